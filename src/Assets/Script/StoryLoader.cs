/*
 * Splash loader. It sizes the splash texture to cover the screen at a 480x800 reference aspect,
 * plays a logo jingle, loads scene 1 in the background, and keeps the splash up until the jingle
 * has finished. It then enables the main menu, fades in, and removes itself.
 */
using UnityEngine;
using System.Collections;

public class StoryLoader : MonoBehaviour {


	void Awake()	{
		float x, y;
		x = y = 0.0f;

		float width;
		float height;

		float scale;

		int wd = Screen.width;
		int hg = Screen.height;
		
		// Narrower than 480:800 (0.6): fit to height and center sideways. For 720x1280, scale is
		// 1.6, width 768, and x is -24. Otherwise fit to width and center vertically.
		if(((float)wd / hg) < 0.6f)	{
			scale = hg / 800.0f;

			width = scale * 480.0f;
			height = hg;

			x = -((width - wd) / 2.0f);
		}
		else	{
			scale = wd / 480.0f;
			
			width = wd;
			height = scale * 800.0f;

			y = -((height - hg) / 2.0f);
		}

		guiTexture.pixelInset = new Rect(x, y, width, height);
	}

	void Start()	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		StartCoroutine(CLoadGame());
	}


	IEnumerator CLoadGame()	{
		// Kept alive so the coroutine keeps running through the level load.
		DontDestroyOnLoad(gameObject);

		yield return null;

		AudioClip ownClip = SoundManager.LoadSFX("LaguLogoBelraLin");
		SoundManager.Instance.PlaySFX(ownClip);

		float clipLength = ownClip.length;
		float lastTime = Time.realtimeSinceStartup;

		AsyncOperation load = Application.LoadLevelAsync(1);
		while(!load.isDone)	{
			yield return null;
		}
		yield return null;  

		// Real time is used, so the wait covers the load plus the jingle. With a 3 s clip and a 1
		// s load, the coroutine waits 2 s more.
		float elapsedTime = Time.realtimeSinceStartup - lastTime;
		if(elapsedTime < clipLength)	{
			GUIManager.Instance.EnableMainMenu(false);
			yield return new WaitForSeconds(clipLength - elapsedTime);
		}
		GUIManager.Instance.EnableMainMenu(true);
		FadeManager.Instance.StartFade(false, Color.black, 1f);

		Destroy(gameObject);
	}
}
