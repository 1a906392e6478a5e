/*
 * Persistent audio hub. It builds one looping source for level music, a second looping source for
 * mini-game music, and CHANNEL_SIZE one-shot SFX channels, all under a "Sound Manager" object that
 * survives scene loads. Level music is picked by index from a clip table whose order matches the
 * BGM_ constants. Mute choices are stored in PlayerPrefs under "BGM" and "SFX", where 1 means
 * audible, and are reapplied in Awake.
 */
using UnityEngine;

public class SoundManager : Singleton<SoundManager> {
	public const int CHANNEL_SIZE = 10;
	/// <summary>
	/// Indices into the bgm table loaded in Awake; the order of entries there must match these
	/// values.
	/// </summary>
	public const int BGM_MINI_GAME = 0;
	public const int BGM_FOREST = 1;
	public const int BGM_FOREST_SNOW = 2;
	public const int BGM_CANDY = 3;
	public const int BGM_CANDY_SNOW = 4;
	public const int BGM_RUINS = 5;
	public const int BGM_RUINS_SNOW = 6;
	
	private Transform soundManagerTransform;
	
	//
	// Background Music
	//
	private AudioSource bgmAudio;
	private AudioSource bgmMiniGameAudio;
	
	//
	// Sound Effects
	//
	private AudioSource[] sfxAudio;	
	
	private Transform bgmTransform;
	private Transform sfxTransform;
	
	private AudioClip[] bgm;
	
	private bool bgmMute;
	private bool sfxMute;
	/// <summary>
	/// Kept apart from the sources so a volume set while muted is remembered and applied on unmute.
	/// </summary>
	private float bgmVolume;
	private float sfxVolume;
	
	// Use this for initialization
	void Awake () {
		DontDestroyOnLoad(gameObject);
		gameObject.name = "Sound Manager";
		
		soundManagerTransform = GetComponent<Transform>();
		
		GameObject bgmManager = new GameObject("BGM Manager");
		bgmTransform = bgmManager.GetComponent<Transform>();
		bgmTransform.parent = soundManagerTransform;
		
		bgmAudio = bgmManager.AddComponent<AudioSource>();
		bgmAudio.playOnAwake = false;
		bgmAudio.loop = true;
		bgmAudio.volume = 1.0f;
		bgmVolume = 1.0f;
		
		bgmMiniGameAudio = bgmManager.AddComponent<AudioSource>();
		bgmMiniGameAudio.playOnAwake = false;
		bgmMiniGameAudio.loop = true;
		bgmMiniGameAudio.volume = 1.0f;
		
		GameObject sfxManager = new GameObject("SFX Manager");
		sfxTransform = sfxManager.GetComponent<Transform>();
		sfxTransform.parent = soundManagerTransform;
		sfxVolume = 1.0f;
		
		sfxAudio = new AudioSource[CHANNEL_SIZE];
		
		for(int i=0;i<CHANNEL_SIZE;++i)	{
			sfxAudio[i] = sfxManager.AddComponent<AudioSource>();
			sfxAudio[i].playOnAwake = false;
			sfxAudio[i].loop = false;
			sfxAudio[i].volume = sfxVolume;
		}
		
		bgm = new AudioClip[] {
			LoadBGM("tako_minigame v1.0c"),
			LoadBGM("tako_forest_normal v1.0a"),
			LoadBGM("tako_forest_salju v1.0c"),
			LoadBGM("tako_candy_normal v1.0k"),
			LoadBGM("tako_candy_salju v1.0c"),
			LoadBGM("tako_ruin_normal v1.0e"),
			LoadBGM("tako_ruin_salju v1.0h")
		};

		// A missing key defaults to 1, so both are audible on first run.
		MuteBGM(PlayerPrefs.GetInt("BGM", 1) == 0);
		MuteSFX(PlayerPrefs.GetInt("SFX", 1) == 0);
	}
	
	public void MuteBGM (bool mute) {
		bgmMute = mute;
		bgmAudio.mute = bgmMute;
		bgmMiniGameAudio.mute = bgmMute;
		// Reapplies the stored volume, since SetBGMVolume only writes to the sources when unmuted.
		SetBGMVolume(bgmVolume);

		PlayerPrefs.SetInt("BGM", bgmMute ? 0 : 1);
	}
	
	public void MuteSFX (bool mute) {
		sfxMute = mute;
		
		int i;
		for(i=0;i<sfxAudio.Length;++i)	{
			sfxAudio[i].mute = sfxMute;
		}

		PlayerPrefs.SetInt("SFX", sfxMute ? 0 : 1);
	}

	public void SetBGMTime(float time)	{
		bgmAudio.time = time;
	}

	public void SetBGMVolume(float vol)	{
		bgmVolume = vol;

		if(!bgmMute)	{
			bgmAudio.volume = vol;
			bgmMiniGameAudio.volume = vol;
		}
	}

	public float GetBGMVolume()	{
		return bgmVolume;
	}

	public bool isBGMMute()	{
		return bgmMute;
	}
	
	public bool isSFXMute() {
		return sfxMute;
	}
	
	//
	// BGM
	//
	public float BGMPitch	{
		get { return (bgmAudio.pitch); }
		set { bgmAudio.pitch = value; }
	}

	public float BGMMiniGamePitch	{
		get { return (bgmMiniGameAudio.pitch); }
		set { bgmMiniGameAudio.pitch = value; }
	}

	public void PlayBGM()	{
		// Does nothing if no clip was ever assigned.
		if(!bgmAudio.isPlaying && bgmAudio.clip != null) {
			PlayBGM (bgmAudio.clip);
		}
	}

	public void PlayBGM(int level)	{
		AudioClip clip = bgm[level];

		// Index 0 goes to the separate mini-game source; every other index goes to the level
		// source.
		if(level == BGM_MINI_GAME)	{
			PlayMiniGameBGM(clip);
		}
		else	{
			PlayBGM(clip);
		}
	}
	
	public void PlayBGM (AudioClip clip) {
		// Level music and mini-game music never play together.
		if(bgmMiniGameAudio.isPlaying)	{
			bgmMiniGameAudio.Stop();
		}

		// The clip is only restarted when it changes; asking for the playing clip again keeps its
		// position.
		if(clip != bgmAudio.clip) {
            bgmAudio.Stop();
            bgmAudio.clip = clip;
        }
	
		if(!bgmAudio.isPlaying) {
            bgmAudio.Play();
        }
	}

	public void PlayMiniGameBGM (AudioClip clip) {
		if(bgmAudio.isPlaying)	{
			// Pausing rather than stopping keeps the level source's clip and position.
			bgmAudio.Pause();
		}

		if(clip != bgmMiniGameAudio.clip) {
			bgmMiniGameAudio.Stop();
			bgmMiniGameAudio.clip = clip;
		}

		if(!bgmMiniGameAudio.isPlaying) {
			bgmMiniGameAudio.Play();
		}
	}
	
	//
	// SFX
	//
	public bool IsPlayingSFX(int channel)	{
		return (sfxAudio[channel].isPlaying);
	}
	
	/// <summary>
	/// channel must be 0 to CHANNEL_SIZE - 1. Each channel holds one clip, so a new clip cuts off
	/// whatever was playing there. While SFX is muted, nothing starts at all.
	/// </summary>
	public void PlaySFX(AudioClip clip, int channel = 0) {
		if (sfxMute) {
			return;
		}
			
		sfxAudio[channel].Stop();
		
		sfxAudio[channel].clip = clip;
		sfxAudio[channel].Play();
	}
	
	public void StopBGM () {
		if (bgmAudio.isPlaying) {
			bgmAudio.Stop();
		}

		if(bgmMiniGameAudio.isPlaying)	{
			bgmMiniGameAudio.Stop();
		}
	}


	public void StopSFX () {
		for (int i = 0; i < sfxAudio.Length; i++) {
			if (sfxAudio[i].isPlaying) {
				sfxAudio[i].Stop();
			}
		}
	}
	
	public void Mute () {
		StopBGM();
		StopSFX();
	}
	
	public static AudioClip LoadBGM (string fileName) {
		return (AudioClip) Resources.Load ("Sounds/BGM/" + fileName);
	}
	
	public static AudioClip LoadSFX (string fileName) {
		return (AudioClip) Resources.Load ("Sounds/SFX/" + fileName);
	}
}
