/*
 * Startup script: keeps the screen awake, initialises Facebook and the sound manager, starts the
 * menu music at half volume, enables the main menu and then destroys itself.
 */
using UnityEngine;

public class GameStory : MonoBehaviour 
{
	// Use this for initialization
	void Awake () 
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	void Start ()
	{
		FacebookManager.Init("YOUR_FACEBOOK_APP_ID");

		SoundManager sm = Singleton<SoundManager>.Instance;
		
		sm.SetBGMVolume(0.5f);
		AudioClip bgm = SoundManager.LoadBGM("tako_mainmenu v1.0c");
		sm.PlayBGM(bgm);
		
		LoadMainMenu();
	}

	// Update is called once per frame
	void Update () 
	{
		if ( Input.GetKeyDown(KeyCode.Escape) )
			Application.Quit();
	}

	void LoadMainMenu()
	{
		Singleton<GameMainMenu>.Instance.enabled = true;
		Destroy(gameObject);
	}
}
