/*
 * Runs the season cycle: it cross-fades every map material between seasons, blinks an ice overlay
 * and freezes coins some seconds into winter, and sets burnables alight some seconds into summer.
 * A single timer, transitionElapsedTime, serves both as the one-second transition clock and as the
 * time spent in the current season, so any call that resets it restarts the freeze or burn
 * countdown. Update drives all timed work and stops while the game is paused. ChangeSeason starts
 * a transition, and DoTransition ends it. The freeze and burn delays come from the staff chosen on
 * the runner.
 */
using UnityEngine;

public class SeasonManager : Singleton<SeasonManager>	{

	#region Static

	private const float delay = 0.25f;
	private const float transitionTime = 1.0f;
	/// <summary>
	/// Display names, in the same order as the seasons array.
	/// </summary>
	public static readonly string[] season_string = {
		"Summer",
		"Winter"
	};

	#endregion

	//------------------------------------------

	private readonly GameEnum.SeasonType[] seasons = {
		GameEnum.SeasonType.SUMMER,
		GameEnum.SeasonType.WINTER
	};

	//------------------------------------------

	#region Mats

	private int alphaID;
	private int blendID;

	private const float NORMAL_START_BURN = 15.0f;
	private const float NORMAL_START_FREEZE = 5.0f;


	// Season materials
	private Material[][] seasonMats;

	/// <summary>
	/// Indices into seasons; during a transition the blend runs from lastSeason to currentSeason.
	/// </summary>
	private int lastSeason;
	private int currentSeason;

	private float startBurn = NORMAL_START_BURN;
	private float startFreeze = NORMAL_START_FREEZE;

	private float transitionElapsedTime;
	private bool isTransition;

	#endregion

	//------------------------------------------

	#region Freeze

	private GameManager gameManager;

	private Material iceCubeMat;
	private Texture iceCubeTex;

	/// <summary>
	/// dim picks the blink alpha (0.5 when set, 1.0 when clear); ndim counts toggles, and blinking
	/// is finished once it reaches DIM_NUMBER.
	/// </summary>
	private bool dim;
	private bool x;
	private float limitDimTime;
	private int ndim = DIM_NUMBER;
	private const int DIM_NUMBER = 6;
	private const float DIM_TIME = 0.25f;

	#endregion


	//------------------------------------------

	void Awake()	{
		iceCubeMat = Resources.Load<Material>("Materials/Winter/IceCubeMat");

		alphaID = Shader.PropertyToID("_Alpha");
		blendID = Shader.PropertyToID("_Blend");
		
		// Loads one material array per world, in enum order, from a folder named after that world.
		System.Array worldArray = System.Enum.GetValues(typeof(GameEnum.GameWorld));
		seasonMats = new Material[worldArray.Length][];
		
		int i = 0;
		foreach(GameEnum.GameWorld world in worldArray)	{
			seasonMats[i++] = Resources.LoadAll<Material>("Materials/Map/" + world + "/");
		}
		
		// Starts every material at blend 0, which is the first season.
		Reset();
	}

	Material LoadMaterial(string name)	{
		return (Resources.Load<Material>("Materials/Map/" + name));
	}


	public void Start()	{
		gameManager = Singleton<GameManager>.Instance;

		// The listener changes startFreeze and startBurn whenever the runner's staff changes.
		GameManager.Runner.AddOnStaffChangedListener(OnStaffChanged);
	}


	public void Reset()	{
		SetAllSeasonMats(0.0f);

		lastSeason = 0;
		currentSeason = 0;

		isTransition = false;
		transitionElapsedTime = 0.0f;
	}

	void Update()	{
		if(gameManager.IsPaused())	{
			return;
		}

		// Time accumulates only while not paused.
		transitionElapsedTime += Time.deltaTime;

		if (seasons[currentSeason] == GameEnum.SeasonType.WINTER) {
			// Blinking runs only after ChangeSeason or ResetSeasonTime sets ndim to 0; it stops
			// once ndim gets back to DIM_NUMBER.
			if (ndim < DIM_NUMBER) {
				FreezeObjects();
			}
		}

		if (seasons[currentSeason] == GameEnum.SeasonType.SUMMER) {
			if (!BurnableBehaviour.IsBurnt) {
				BurnObjects();
			}
		}

		if (isTransition)	{
			DoTransition();
		}
	}


	public bool ChangeSeason(bool reverse = false)	{
		// A season change is refused while a transition is still running, and the caller gets
		// false.
		if(isTransition)	{
			return false;
		}

		if (reverse) {
			ToSeasonBefore();
		} else {
			ToSeasonAfter();
		}

		transitionElapsedTime = 0.0f;

		if (seasons[currentSeason] == GameEnum.SeasonType.WINTER)
		{
			// Arms the ice blink so it starts after startFreeze seconds, with its first toggle
			// DIM_TIME later.
			limitDimTime = startFreeze + DIM_TIME;
			dim = true;
			ndim = 0;
			iceCubeMat.SetFloat(alphaID, 0.0f);
		}

		gameManager.OnChangeSeason(seasons[currentSeason]);

		return (true);
	}

	public GameEnum.SeasonType CurrentSeason	{
		get { return (seasons[currentSeason]); }
	}

	void ToSeasonBefore()	{
		lastSeason = currentSeason;
		// Steps the index backward and wraps to the last season when it falls below zero.
		--currentSeason;

		if(currentSeason < 0)	{
			currentSeason = seasons.Length - 1;
		}

		isTransition = true;
	}

	void ToSeasonAfter()	{
		lastSeason = currentSeason;
		// Steps the index forward and wraps to 0 after the last season.
		++currentSeason;

		if(currentSeason == seasons.Length)	{
			currentSeason = 0;
		}

		isTransition = true;
	}

	void SetAllSeasonMats(float blend)	{
		for(int i=0;i<seasonMats.Length;++i)	{
			for(int j=0;j<seasonMats[i].Length;++j)	{
				seasonMats[i][j].SetFloat(blendID, blend);
			}
		}
	}

	void DoTransition()	{
		// The season indices serve as blend values, and the timer is the lerp factor, so with two
		// seasons the blend goes 0 to 1 or 1 to 0 over one second; Lerp clamps anything past that.
		SetAllSeasonMats(Mathf.Lerp(lastSeason, currentSeason, transitionElapsedTime));

		if(seasons[lastSeason] == GameEnum.SeasonType.WINTER)	{
			// Fades the ice alpha from 1 to 0 over the same second.
			MeltObjects();
		}


		// After transitionTime, coins thaw when leaving winter and burning is undone when leaving
		// summer.
		if(transitionElapsedTime >= transitionTime)	{
			if (seasons [lastSeason] == GameEnum.SeasonType.WINTER) {
				CoinController.FreezeCoin (false);
			}

			if (seasons [lastSeason] == GameEnum.SeasonType.SUMMER) {
				BurnableBehaviour.Burn(false);
			}

			isTransition = false;
		}
	}

	void FreezeObjects()
	{
		// Trace with startFreeze 5: alpha stays at 0.5 until 5.25 s, then toggles at 5.5, 5.75,
		// 6.0, 6.25 and 6.5 s. On the sixth toggle, coins freeze and alpha is fixed at 1.
		if (transitionElapsedTime > startFreeze)
		{
			iceCubeMat.SetFloat(alphaID, dim ? 0.5f : 1.0f);

			if (transitionElapsedTime > limitDimTime)
			{
				dim = !dim;
				limitDimTime += DIM_TIME;
				ndim++;
			}

			if (ndim == DIM_NUMBER)
			{
				if (seasons [currentSeason] == GameEnum.SeasonType.WINTER) {
					CoinController.FreezeCoin (true);
				}
				iceCubeMat.SetFloat(alphaID, 1.0f);
			}	
		}
	}

    void MeltObjects()
    {
		iceCubeMat.SetFloat(alphaID, Mathf.Lerp(1.0f, 0.0f, transitionElapsedTime));
    }


	public void PauseSeasonTime()	{
		// Sets the season timer back to zero, so any pending freeze or burn countdown starts over.
		transitionElapsedTime = 0.0f;
	}

	public void ResetSeasonTime()	{
		transitionElapsedTime = 0.0f;
		if (seasons[currentSeason] == GameEnum.SeasonType.WINTER)
		{
			limitDimTime = startFreeze + DIM_TIME;
			dim = true;
			ndim = 0;
			iceCubeMat.SetFloat(alphaID, 0.0f);
			// Also thaws coins and clears burning, so the current season replays its effects from
			// the start.
			CoinController.FreezeCoin (false);
		}

		if (seasons [currentSeason] == GameEnum.SeasonType.SUMMER) {
			BurnableBehaviour.Burn(false);
		}	
	}

	public void StartBurn()	{
		// Moves the timer 2 s past startBurn, so the next unpaused Update in summer burns at once.
		transitionElapsedTime = startBurn + 2.0f;
	}
	/// <summary>
	/// Burn terjadi di seluruh obyek object
	/// yg disebut di BurnableBehaviour.
	/// Burnable di enable jika transitionEla melebihi startBurn.
	/// </summary>
	public void BurnObjects()	
	{
		if (transitionElapsedTime > startBurn)
		{
			BurnableBehaviour.Burn(true);
		}
	}

	/// <summary>
	/// Seconds into winter before the freeze, and into summer before the burn; any other staff gets
	/// the normal 5 and 15.
	/// </summary>
	void OnStaffChanged(GameEnum.StaffType type)	{
		switch(type)	{
		case GameEnum.StaffType.GRINNINGDRAGON_STAFF:
			startFreeze = 10.0f;
			startBurn = 45.0f;
			break;
		case GameEnum.StaffType.XMAS_TREE:
			startFreeze = 7.5f;
			startBurn = 22.5f;
			break;
		case GameEnum.StaffType.LEVEL3:
			startFreeze = 7.5f;
			startBurn = NORMAL_START_BURN;
			break;
		case GameEnum.StaffType.LEVEL4:
			startFreeze = NORMAL_START_FREEZE * 2.0f;
			startBurn = NORMAL_START_BURN;
			break;
		case GameEnum.StaffType.LEVEL5:
			startFreeze = NORMAL_START_BURN;
			startBurn = NORMAL_START_BURN;
			break;
		default:
			startFreeze = NORMAL_START_FREEZE;
			startBurn = NORMAL_START_BURN;
			break;
		}
	}
}
