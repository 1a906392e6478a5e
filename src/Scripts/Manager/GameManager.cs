/*
 * Runs one endless-run session as a scene singleton. Each frame it turns the runner's forward
 * movement into a scored distance, scaled by a multiplier that eggs raise. Crossing distance
 * thresholds changes the coin pattern, the map limit, the run speed and the scheduled next world.
 * State changes arrive through SetState, which switches music and camera, notifies static
 * listeners and, on game over, either restarts the tutorial or waits for the result screen before
 * saving. Mission progress lives in static arrays: slots 0 to 2 hold level missions parsed from a
 * text table and slot 3 the dragon mission, counted by OnMissionUpdate and written to
 * PersonalManager by UpdateSaveData.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// Reached as Singleton&lt;GameManager&gt;.Instance; several static mission methods below reach the
/// scene instance the same way, so they depend on one existing.
/// </summary>
class GameManager : Singleton<GameManager>
{
	public const float GRAVITY_VALUE = -0.1f;
	/// <summary>
	/// Once the runner's z passes this value, Update calls Relocate, which shifts the runner,
	/// camera and active scenery back by that z.
	/// </summary>
	const float DISTANCE_LIMIT = 50000;
	/// <summary>
	/// Speed step given to both the runner and the map's yak run each time another
	/// DISTANCE_ACCELERATION_LIMIT of scored distance builds up.
	/// </summary>
	internal const float ACCELERATION = 0.005f;
	const float DISTANCE_ACCELERATION_LIMIT = 100;
	/// <summary>
	/// Scales world movement into scored distance: with multiplier 3, moving 4 units adds 4 * 3 *
	/// 0.5 = 6.
	/// </summary>
	const float DIST_MOD = 0.5f;
	/// <summary>
	/// Upper bound for the live multiplier in NotifyEggAdded and for the starting multiplier in
	/// StartMultiplier, UpdateMultiplier and GetMultiplierIncrease.
	/// </summary>
	const int MAX_MULTIPLIER = 15;
	
	
	DragonController dragon;
	GUIManager guiManager;

	GameEnum.GameState mode;
	/// <summary>
	/// Index of the next entry in mapLimitDistance; when totalDistance passes mapLimitDistance[i],
	/// Update hands mapLimit[i] to MapManager and advances, so the two arrays are read in parallel
	/// and must stay the same length.
	/// </summary>
	int nextMapLimit;
	int[] mapLimitDistance = { 0, 500, 1500 };
	int[] mapLimit = { 12, 20, 29 };

	/// <summary>
	/// Indexes patternDistance and coinPattern together: coinPattern[i] is applied once
	/// totalDistance exceeds the threshold that the NextPattern setter derives from
	/// patternDistance[i].
	/// </summary>
	int nextPattern = 1;
	int[] patternDistance = { 0, 500, 2500, 5000, 10000, 20000 };
	/// <summary>
	/// Each entry is a three-value pattern handed to CoinController; entry 0 is all zeros because
	/// new int[3] starts zeroed.
	/// </summary>
	int[][] coinPattern = { new int[3], new int[3] { 0, 0, 1 }, new int[3] { 0, 1, 1 }, new int[3] { 0, 1, 2 },
			new int[3] { 1, 1, 2 }, new int[3] { 2, 2, 2 } };
	
	/// <summary>
	/// Gates only the Escape-key handling in Update; restarts set it back to true.
	/// </summary>
	bool allowInput = true;
	/// <summary>
	/// Live multiplier for the run; eggsCollected counts toward nextEggsRequired, the eggs needed
	/// beyond which the next step is reached.
	/// </summary>
	int distMultiplier;
	int eggsCollected;
	int nextEggsRequired;
	/// <summary>
	/// Scored distance for the run, already multiplied; Distance floors it for missions and
	/// analytics.
	/// </summary>
	float totalDistance;
	/// <summary>
	/// Scored distance since the last speed step; it is reduced rather than zeroed when a step is
	/// applied, so the excess carries over.
	/// </summary>
	float currentDistance;
	/// <summary>
	/// Runner z at the last counted frame; every teleport (reset, revive, relocate) must move it
	/// too, or the jump would be scored as distance.
	/// </summary>
	float lastZ;
	
	bool gameOver;
	/// <summary>
	/// Set both by SetPaused, which also stops time, and by SetPseudoPaused, which does not; Update
	/// skips all scoring while it is set.
	/// </summary>
	bool isPaused;
	
	Transform runnerTransform;
	Transform cameraTransform;
	Transform mapManagerTransform;
	Transform objectManagerTransform;
	Transform coinManagerTransform;
	
	public static RunnerController Runner { private set; get; }
	internal DragonController Dragon { get { return dragon; } }
	internal int Distance { get { return Mathf.FloorToInt(totalDistance); } }
	/// <summary>
	/// Assigning NextPattern recomputes NextPatternDistance from patternDistance, cut to 78% when
	/// DragonController.AccType is BIRTHDAY_HAT (2500 becomes 1950). Past the last entry it becomes
	/// int.MaxValue, so no further pattern fires.
	/// </summary>
	int NextPattern { get { return nextPattern; } set { nextPattern = value;
			if (nextPattern < patternDistance.Length) { int z = patternDistance[nextPattern];
				if (DragonController.AccType == GameEnum.DragonAccType.BIRTHDAY_HAT) {
					z = (int)(z * 0.78f); }
				NextPatternDistance = z; }
			else { NextPatternDistance = int.MaxValue; } } }
	int NextPatternDistance { get; set; }
	int Multiplier { get { return distMultiplier; } }
	/// <summary>
	/// Fraction of the way to the next multiplier step, shown by the GUI; 3 of 4 eggs gives 0.75.
	/// </summary>
	float MultiplierProgress { get { return (float)eggsCollected / nextEggsRequired; } }
	/// <summary>
	/// True when Unity reports more than 900 MB of system memory and more than 100 MB of graphics
	/// memory; both readings are in megabytes.
	/// </summary>
	public static bool IsHighRAMDevice {
		get {
			int memory = SystemInfo.systemMemorySize;
			int gfxMemory = SystemInfo.graphicsMemorySize;
			return (memory > 900 && gfxMemory > 100);
		}
	}
	
	/// <summary>
	/// Static so the static mission methods can read and write saved progress; assigned in Awake.
	/// </summary>
	static PersonalManager personalManager;
	/// <summary>
	/// The totalDistance at which Update picks the next world; newWorld arms that check and
	/// NextWorld clears it, so each UpdateNextWorldDistance call leads to at most one pick.
	/// </summary>
	float nextWorldDistance = 0;
	bool newWorld;
	
	static GoogleAnalyticsV3 analytics;
	static GoogleAnalyticsV3 GA { get { return analytics; } }
	/// <summary>
	/// Per-session figures sent to analytics on quit: plays counted by OnPlay, and the best floored
	/// distance of runs that truly ended.
	/// </summary>
	int totalPlay;
	int bestDistance;
	
	GameObject tutorialArrow;
	Animation tutorialArrowAnim;
	GameObject tutorialDoubleTap;
	Animation tutorialDoubleTapAnim;
	bool tutorial = false;
	/// <summary>
	/// Tutorial resume point in runner z: the start z on a fresh pass, raised at the checkpoints at
	/// 240, 360 and 480 in DoTutorial.
	/// </summary>
	float zCheckpoint;
	/// <summary>
	/// Egg progress and multiplier a run starts with, derived from the mission level by
	/// UpdateMultiplier and restored by ResetGame.
	/// </summary>
	int startEggsCollected;
	int startEggsRequired;
	int startMultiplier;

	/// <summary>
	/// guiManager is assigned before UpdateMultiplier runs, because that call pushes the multiplier
	/// to the GUI. LoadLevelMissions repeats the same UpdateMultiplier call with the same level
	/// through UpdateLevelMissions.
	/// </summary>
	void Awake()
	{
		analytics = GameObject.FindObjectOfType<GoogleAnalyticsV3>();
		// FindObjectOfType returns null when no such object exists, so a GoogleAnalyticsV3 object
		// has to be in the scene for StartSession and LogEvent to work.
		analytics.StartSession();

		GameMainMenu gameMenu = Singleton<GameMainMenu>.Instance;
		Runner = gameMenu.Tako;
		dragon = gameMenu.Dragon;
		guiManager = Singleton<GUIManager>.Instance;
		
		runnerTransform = Runner.GetComponent<Transform>();
		cameraTransform = Camera.main.GetComponent<Transform>();
		distMultiplier = 1;
		eggsCollected = 0;
		nextEggsRequired = 0;
		totalDistance = 0;
		currentDistance = 0;
		lastZ = runnerTransform.position.z;
		
		gameOver = false;
		isPaused = false;
		// Starts disabled, so Update does not run until the component is enabled;
		// OnApplicationPause and CStartRevive branch on this flag.
		enabled = false;
		tutorial = false;
		
		personalManager = PersonalManager.Instance;

		int missionLv = personalManager.MissionLevel;

		UpdateMultiplier(missionLv - 1);
		LoadLevelMissions(missionLv);
		UpdateDragonMission();
	}
	
	void Start()
	{
		// Relocate moves the children of this transform, the map tiles.
		mapManagerTransform = Singleton<MapManager>.Instance.transform;
	}

	/// <summary>
	/// Re-reads the dragon from the main menu so that SetState, ResetGame and the revive and
	/// restart paths act on the one currently selected.
	/// </summary>
	internal void UpdateDragon()
	{
		GameMainMenu gameMenu = Singleton<GameMainMenu>.Instance;
		dragon = gameMenu.Dragon;
	}

	/// <summary>
	/// Handles the Escape key, then, unless paused, scores this frame's movement and applies any
	/// thresholds it crosses.
	/// </summary>
	void Update()
	{
		if (allowInput)
		{
			// Track Android HW escape button
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape during play opens the pause menu and freezes time; when already paused or
				// after game over, the GUI decides what Back does.
				if (!isPaused && !gameOver)
				{
					guiManager.ShowPauseMenu(true);
					SetPaused(true);
				}
				else
				{
					guiManager.BackPressedOnPlay();
				}
			}
		}

		if (isPaused)
		{
			return;
		}
		
		// Distance is scored only outside the TAKO_JUMP, FLAP, JJD and GAME_OVER states, and only
		// while the runner's speed is positive.
		if (mode != GameEnum.GameState.TAKO_JUMP && mode != GameEnum.GameState.FLAP && mode != GameEnum.GameState.JJD
			&& mode != GameEnum.GameState.GAME_OVER && Runner.GetSpeed() > 0)
		{
			float runnerZ = runnerTransform.position.z;
			
			// Measured before any relocation, so the teleport inside Relocate is never counted as
			// movement.
			float dist = (runnerZ - lastZ) * distMultiplier * DIST_MOD;

			// Relocate shifts the world back by runnerZ; re-reading the position lets lastZ below
			// follow the runner to its new spot.
			if (runnerZ > DISTANCE_LIMIT)
			{
				Relocate(runnerZ);
				runnerZ = runnerTransform.position.z;
			}

			totalDistance += dist;
			currentDistance += dist;

			// At most one coin pattern is applied per frame; the NextPattern setter then computes
			// the following threshold.
			if (NextPattern < patternDistance.Length && totalDistance > NextPatternDistance)
			{
				CoinController.SetCoinPattern(coinPattern[NextPattern]);
				NextPattern++;
			}

			// Same scheme as the coin patterns, with at most one map limit per frame.
			if (nextMapLimit < mapLimitDistance.Length && totalDistance > mapLimitDistance[nextMapLimit])
			{
				MapManager.SetMapLimit(mapLimit[nextMapLimit]);
				nextMapLimit++;
			}

			// Acceleration
			if (currentDistance > DISTANCE_ACCELERATION_LIMIT)
			{
				// One speed step per frame at most; with 130 accumulated, one step is applied and
				// 30 carries over.
				Runner.Accelerate(ACCELERATION);
				MapManager.AccelerateYakRun(ACCELERATION);
				currentDistance -= DISTANCE_ACCELERATION_LIMIT;
			}

			lastZ = runnerZ;
			
			// Setting nextWorldDistance to float.MaxValue first keeps this check from firing again
			// until UpdateNextWorldDistance reschedules it.
			if (newWorld && totalDistance > nextWorldDistance)
			{
				nextWorldDistance = float.MaxValue;
				NextWorld();
			}
		}
	}
	
	/// <summary>
	/// Collects every GameWorld value except the current one and picks one at random for
	/// MapManager.NextWorld. The list is one shorter than the enum, so the current world has to be
	/// one of its values.
	/// </summary>
	internal void NextWorld()
	{
		MapManager mapManager = Singleton<MapManager>.Instance;
		
		GameEnum.GameWorld currWorld = mapManager.World;
		System.Array worldArray =  System.Enum.GetValues(typeof(GameEnum.GameWorld));
		GameEnum.GameWorld[] worlds = new GameEnum.GameWorld[worldArray.Length - 1];
		int i = 0;
		foreach (GameEnum.GameWorld w in worldArray)
		{
			if (w != currWorld) {
				worlds[i++] = w;
			}
		}
		
		GameEnum.GameWorld nextWorld;
		// With BIRTHDAY staff and outside Valentine, a roll below 50 of 0 to 99 picks Valentine.
		// Otherwise the pick is one of the first two remaining worlds in enum order, which may
		// itself be Valentine.
		if (currWorld != GameEnum.GameWorld.Valentine &&
				Runner.GetStaff() == GameEnum.StaffType.BIRTHDAY)
		{
			int r = Random.Range(0, 100);
			if (r < 50) {
				nextWorld = GameEnum.GameWorld.Valentine;
			} else {
				nextWorld = worlds[Random.Range(0, 100) % 2];
			}
		} else {
			// Random.Range with int arguments excludes 100, giving 0 to 99; the modulo maps that
			// onto the remaining worlds.
			nextWorld = worlds[Random.Range(0, 100) % worlds.Length];
		}
		mapManager.NextWorld = nextWorld;
		
		newWorld = false;
	}
	
	/// <summary>
	/// Schedules the next world between offset and offset + 499 beyond the current totalDistance,
	/// where offset = 1000 + (multiplier - 1) * 800; with multiplier 3 that is 2600 to 3099 more.
	/// In Valentine the distance is unreachable, though newWorld is still armed.
	/// </summary>
	void UpdateNextWorldDistance()
	{
		if (runnerWorld == GameEnum.GameWorld.Valentine)
		{
			nextWorldDistance = float.MaxValue;
		}
		else
		{
			int offset = 1000 + (distMultiplier - 1) * 800;
			nextWorldDistance = totalDistance + Random.Range(offset, offset + 500);
		}
		newWorld = true;
	}

	/// <summary>
	/// Moves the camera and every active map tile, object and coin back by dist along z and resets
	/// the runner, keeping relative positions. The object and coin parents are looked up by name on
	/// first use.
	/// </summary>
	void Relocate(float dist)
	{
		if (objectManagerTransform == null)
		{
			objectManagerTransform = GameObject.Find("Object Manager").transform;
			coinManagerTransform = GameObject.Find("Coin Manager").transform;
		}
		
		// Runner
		Runner.ResetPosition();
		
		// Camera
		Vector3 position = cameraTransform.position;
		position.z -= dist;
		cameraTransform.position = position;
		
		// Map
		foreach (Transform tile in mapManagerTransform)
		{
			if (tile.gameObject.activeSelf)
			{
				position = tile.position;
				position.z -= dist;
				tile.position = position;
			}
		}
		
		// Objects
		foreach (Transform obj in objectManagerTransform)
		{
			// Inactive objects tagged CupidHeart are shifted as well, unlike inactive tiles and
			// coins.
			if (obj.gameObject.activeSelf || obj.CompareTag("CupidHeart"))
			{
				position = obj.position;
				position.z -= dist;
				obj.position = position;
			}
		}
		
		// Coins
		foreach (Transform coin in coinManagerTransform)
		{
			if (coin.gameObject.activeSelf)
			{
				position = coin.position;
				position.z -= dist;
				coin.position = position;
			}
		}
	}
	
	/// <summary>
	/// Instantiates the arrow prefab on the first request to show it, parents it to the camera and
	/// reuses the prefab's position as its local offset; later calls only toggle it. A hide request
	/// before creation does nothing, so DoTutorial always shows it before calling Play on
	/// tutorialArrowAnim.
	/// </summary>
	void ShowTutorialArrow(bool flag)
	{
		if (tutorialArrow == null) {
			if (flag)
			{
				tutorialArrow = (GameObject)Object.Instantiate(Resources.Load("Prefabs/TutorialArrow"));
				tutorialArrowAnim = tutorialArrow.animation;
				
				Transform tutorialArrowTransform = tutorialArrow.transform;
				Vector3 position = tutorialArrowTransform.position;
				tutorialArrowTransform.parent = cameraTransform;
				tutorialArrowTransform.localPosition = position;
			}
		} else {
			tutorialArrow.SetActive(flag);
		}
	}
	
	/// <summary>
	/// Created on the first show request, like the arrow. Its GUITexture inset is scaled once by
	/// DisplayManager.UIScale, so at scale 2 a 100-pixel-wide inset becomes 200.
	/// </summary>
	void ShowTutorialDoubleTap(bool flag)
	{
		if (tutorialDoubleTap == null) {
			if (flag)
			{
				tutorialDoubleTap = (GameObject)Object.Instantiate(Resources.Load("Prefabs/TutorialDoubleTap"));
				tutorialDoubleTapAnim = tutorialDoubleTap.animation;
				
				GUITexture guiTexture = tutorialDoubleTap.GetComponent<GUITexture>();
				Rect pixelInset = guiTexture.pixelInset;
				float scale = DisplayManager.UIScale;
				pixelInset.x *= scale;
				pixelInset.y *= scale;
				pixelInset.width *= scale;
				pixelInset.height *= scale;
				guiTexture.pixelInset = pixelInset;
			}
		} else {
			tutorialDoubleTap.SetActive(flag);
		}
	}
	
	/// <summary>
	/// Started by name so RestartTutorial can stop it with StopCoroutine("DoTutorial"), which in
	/// Unity only stops coroutines started by string.
	/// </summary>
	public void EnterTutorial()
	{
		tutorial = true;
		Singleton<MapManager>.Instance.LoadTutorialMap();
		
		StartCoroutine("DoTutorial", 0f);
	}
	
	/// <summary>
	/// Clearing the flag is enough to end DoTutorial: every wait loop, and the check after it,
	/// exits once tutorial is false.
	/// </summary>
	void ExitTutorial()
	{
		tutorial = false;
	}
	
	public void ShowMainMenu()
	{
		if (tutorial) ExitTutorial();
		Singleton<GameMainMenu>.Instance.Show();
	}
	
	/// <summary>
	/// Walks the runner through stages keyed by z, waiting on fixed updates until each target is
	/// reached and showing arrow cues between stages. A non-zero checkpoint resumes: the runner is
	/// placed at zCheckpoint, and every stage whose target is already behind it passes at once.
	/// </summary>
	IEnumerator DoTutorial(float checkpoint = 0)
	{
		if (!tutorial)
		{
			yield break;
		}

		// Zero means a fresh pass, which records the current z as the resume point.
		bool fromCheckpoint = checkpoint != 0;
		
		if (fromCheckpoint)
		{
			Vector3 pos = runnerTransform.position;
			pos.z = zCheckpoint;
			runnerTransform.position = pos;
		}
		else
		{
			zCheckpoint = runnerTransform.position.z;
		}
		
		BurnableBehaviour.Reset();
		
		Runner.TutorialPreCast();
		SeasonManager seasonManager = Singleton<SeasonManager>.Instance;
				
		int zTarget = 90;
		ShowTutorialArrow(false);
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 134;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowUp");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 156;
		ShowTutorialArrow(false);
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 188;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowUp");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 230;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowUp");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 240;
		ShowTutorialArrow(false);
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		// Checkpoint
		if (zTarget > zCheckpoint)
		{
			// Only ever raised, so a restart does not move the resume point backward.
			zCheckpoint = zTarget;
		}
		
		zTarget = 284;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowLeft");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 320;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowRight");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 360;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowRight");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		// Checkpoint
		if (zTarget > zCheckpoint)
		{
			zCheckpoint = zTarget;
		}
		
		zTarget = 400;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowDown");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 440;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowDown");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		zTarget = 480;
		ShowTutorialArrow(true);
		tutorialArrowAnim.Play("TutorialArrowDown");
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		// Checkpoint
		if (zTarget > zCheckpoint)
		{
			zCheckpoint = zTarget;
		}

		ShowTutorialArrow(false);

		// Burning is restarted here only when resuming exactly at the last checkpoint (480); a
		// fresh pass or an earlier resume reaches this point without calling StartBurn.
		if (fromCheckpoint && checkpoint == zTarget)
		{
			seasonManager.StartBurn();
			BurnableBehaviour[] burnables = (BurnableBehaviour[])FindObjectsOfType(typeof(BurnableBehaviour));
			foreach (BurnableBehaviour bb in burnables)
			{
				bb.StartBurn();
			}
		}
		
		Runner.EnableInput(true);
		
		zTarget = 550;
		ShowTutorialDoubleTap(true);
		tutorialDoubleTapAnim.Play();
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		ShowTutorialDoubleTap(false);
		
		zTarget = 600;
		while (runnerTransform.position.z < zTarget && tutorial)
		{
			yield return new WaitForFixedUpdate();
		}
		if (!tutorial) yield break;
		
		// Reaching z 600 records completion in PersonalManager before the flag is cleared.
		personalManager.FinishTutorial();
		ExitTutorial();
	}

	public GameEnum.GameState GetMode()
	{
		return mode;
	}

	/// <summary>
	/// Music changes only when crossing the mini-game boundary: entering FLAP..JJD from another
	/// state plays track 0, and leaving restores the world-and-season track. Moves between two
	/// states on the same side keep the current music.
	/// </summary>
	public void SetState(GameEnum.GameState m)
	{
		if (!IsMiniGame(mode))
		{
			if (IsMiniGame(m))
			{
				Singleton<SoundManager>.Instance.PlayBGM(0);
			}
		}
		else if (!IsMiniGame(m))
		{
			ResetBGM();
		}
		
		// On game over the dragon is hidden; in the tutorial the run restarts at once from the
		// checkpoint, otherwise WaitResult waits for the GUI.
		mode = m;
		if (mode == GameEnum.GameState.GAME_OVER)
		{
			gameOver = true;
			dragon.gameObject.SetActive(false);
			if (tutorial)
			{
				RestartTutorial();
			}
			else
			{
				StartCoroutine(WaitResult());
			}
		}
		else
		{
			Singleton<CameraController>.Instance.ChangeView(mode);
		}
		
		// Refreshed after every state change, because Update, ResetGame and DoTutorial all read
		// the runner's z from this transform.
		runnerTransform = Runner.RunnerTransform;
		
		// Listeners run after the new mode and camera view are already in place.
		if (onModeChange != null)
		{
			onModeChange(mode);
		}
	}

	/// <summary>
	/// Yields one frame, then waits while the GUI is in its save-me phase. Only a true game over
	/// scores RUN missions, saves and updates bestDistance; a revived run keeps counting instead.
	/// </summary>
	IEnumerator WaitResult()
	{
		yield return null;

		while (guiManager.InSaveMe)
		{
			yield return null;
		}		

		if (guiManager.TrueGameOver)
		{
			if (anyRunMissionLevel || anyRunMissionDragon)
			{
				// Added before saving, so the cumulative RUN counts persisted by UpdateSaveData
				// include this run. With gameOver set, GetMissionCount stops adding live distance,
				// so the run is counted only once.
				OnMissionUpdate(GameEnum.ChallengeType.RUN, Distance);
			}
			UpdateSaveData();
			int dist = Distance;
			if (dist > bestDistance)
			{
				bestDistance = dist;
			}
		}
	}

	public delegate void OnModeChangeEvent(GameEnum.GameState mode);

	/// <summary>
	/// Static, so subscribers outlive the instance; OnDestroy sets it to null to drop them all.
	/// </summary>
	static event OnModeChangeEvent onModeChange;

	public static void AddModeChangeListener(OnModeChangeEvent listener)
	{
		onModeChange += listener;
	}
	
	public static void RemoveModeChangeListener(OnModeChangeEvent listener)
	{
		onModeChange -= listener;
	}

	/// <summary>
	/// When leaving JJD, hands control back from the JJD camera and runner component to the normal
	/// ones and destroys the JJD manager before the common reset.
	/// </summary>
	public void StartGame()
	{
		if (mode == GameEnum.GameState.JJD)
		{
			CameraController cc = Singleton<CameraController>.Instance;
			cc.GetComponent<CameraJJD>().enabled = false;
			cc.enabled = true;
			cc.camera.orthographic = false;
			Singleton<MapManager>.Instance.enabled = true;

			JJDTako jjdTako = Runner.GetComponent<JJDTako>();
			jjdTako.enabled = false;
			jjdTako.StopAllCoroutines();
			Singleton<JJDManager>.Instance.DestroyInstance();
		}

		ResetGame();
		Singleton<MapManager>.Instance.Reset();
	}

	/// <summary>
	/// Returns the multiplier and egg progress to the starting values derived from the mission
	/// level, not to 1, and zeroes both distances.
	/// </summary>
	void ResetGame()
	{
		dragon.gameObject.SetActive(true);
		Singleton<ParticleManager>.Instance.StopAllParticleFX();
		CoinController.Reset();
		BurnableBehaviour.Reset();
		Singleton<SeasonManager>.Instance.Reset();
		Runner.Reset();

		SetState(GameEnum.GameState.NORMAL);
		Singleton<CameraController>.Instance.ChangeView(mode);

		distMultiplier = StartMultiplier;
		nextEggsRequired = startEggsRequired;
		eggsCollected = startEggsCollected;

		totalDistance = 0;
		currentDistance = 0;
		// Read after SetState, which has just refreshed runnerTransform.
		lastZ = runnerTransform.position.z;
		
		NextPattern = 1;
		nextMapLimit = 0;
		// Scheduled from the runnerWorld last set by OnRunnerWorldChanged, using the multiplier
		// restored above.
		UpdateNextWorldDistance();
		ResetCoinPattern();
		// Applies the first map limit directly; Update applies mapLimit[0] again once
		// totalDistance passes 0, then moves on.
		MapManager.SetMapLimit(mapLimit[nextMapLimit]);

		gameOver = false;
		SetPaused(false);

		guiManager.UpdateMultiplier(distMultiplier, MultiplierProgress);

		ResetMissionState();
	}
	
	/// <summary>
	/// Continues the current run: totalDistance, multiplier and mission counts are kept.
	/// currentDistance is zeroed and lastZ moves to the revive position, so the jump is not scored.
	/// </summary>
	public void Revive()
	{
		Singleton<FadeManager>.Instance.StartFade(false, Color.white, 1f);
		
		Singleton<SeasonManager>.Instance.Reset();
		
		Vector3 loadPosition = Singleton<MapManager>.Instance.LoadReviveMap();
		
		dragon.gameObject.SetActive(true);
		Singleton<ParticleManager>.Instance.StopAllParticleFX();
		CoinController.FreezeCoin(false);
		BurnableBehaviour.Reset();
		Singleton<SeasonManager>.Instance.Reset();
		Runner.Revive(loadPosition);
		
		guiManager.ShowGameplayGUI();

		SetState(GameEnum.GameState.NORMAL);
		Singleton<CameraController>.Instance.ChangeView(mode);
		
		currentDistance = 0;
		lastZ = Runner.RunnerPosition.z;
		
		gameOver = false;
		SetPaused(false);
		
		StartCoroutine(CStartRevive());
	}
	
	/// <summary>
	/// Holds the runner for two seconds of scaled time under the pseudo-pause, which sets isPaused
	/// without touching Time.timeScale, so Time.deltaTime keeps advancing. The wait ends early if
	/// the component is disabled, and the run resumes at its saved speed only if the component is
	/// still enabled.
	/// </summary>
	IEnumerator CStartRevive()
	{
		RunnerController runner = Runner;

		guiManager.EnableInputGameplay(false);
		runner.EnableInput(false);
		SetPseudoPaused(true);

		float lastSpeed = runner.GetSpeed();

		runner.animation.Play("Chest Idle");
		runner.HaltRun();

		float elapsedTime = 0;
		while (enabled && elapsedTime < 2f)
		{
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		SetPseudoPaused(false);
		
		if (enabled)
		{
			runner.StartRun(lastSpeed);
			guiManager.EnableInputGameplay(true);
			runner.EnableInput(true);
			Runner.Play();
			dragon.Play();
		}
	}

	/// <summary>
	/// Full reset followed by a map restart. OnRunnerWorldChanged then sets the world music and
	/// reschedules the next world, and OnPlay counts the play for analytics.
	/// </summary>
	public void RestartGame()
	{
		Singleton<FadeManager>.Instance.StartFade(false, Color.white, 1f);

		guiManager.ShowGameplayGUI();

		ResetGame();
		Runner.Play();
		dragon.Play();
		Singleton<MapManager>.Instance.RestartGameMap(true);
		OnRunnerWorldChanged(Singleton<MapManager>.Instance.World);
		SetPaused(false);

		Runner.EnableInput(true);
		allowInput = true;

		OnPlay();
	}
	
	/// <summary>
	/// Resets the run, stops any running DoTutorial and starts it again, either from the stored
	/// checkpoint or from the beginning.
	/// </summary>
	public void RestartTutorial()
	{
		Singleton<FadeManager>.Instance.StartFade(false, Color.white, 0.2f);
		
		guiManager.ShowGameplayGUI();
		
		ResetGame();
		Runner.Play();
		dragon.Play();
		SetPaused(false);
		
		Runner.EnableInput(true);
		allowInput = true;
		
		ShowTutorialArrow(false);
		
		Singleton<SoundManager>.Instance.PlayBGM(1);
		
		StopCoroutine("DoTutorial");
		// Above 150, zCheckpoint is rounded up to a multiple of 4 and counted in units of 4 past z
		// 120, then split into groups of 30 and a remainder. For 360: (360-120)/4 = 60, so burned
		// = 2 and numSection = 0. A value of 250 rounds to 252, giving 33, so burned = 1 and
		// numSection = 3.
		if (zCheckpoint > 150)
		{
			int burned = 0;
			zCheckpoint = (int)Mathf.Ceil(zCheckpoint / 4) * 4;
			int numSection = (int)((zCheckpoint - 120) / 4);
			if (numSection >= 30)
			{
				burned = numSection / 30;
				numSection -= burned * 30;
			}
			// The flag is set again before DoTutorial starts, because DoTutorial returns at once
			// while tutorial is false.
			tutorial = true;
			Singleton<MapManager>.Instance.ResetTutorial(burned, zCheckpoint, numSection);
			StartCoroutine("DoTutorial", zCheckpoint);
		}
		else
		{
			tutorial = true;
			Singleton<MapManager>.Instance.ResetTutorial(4, 0f, 0);
			Singleton<MapManager>.Instance.LoadTutorialMap();
			StartCoroutine("DoTutorial", 0f);
		}
	}

	/// <summary>
	/// A full pause also sets Time.timeScale to 0, which stops fixed updates, so DoTutorial's
	/// WaitForFixedUpdate loops hold until time resumes.
	/// </summary>
	public void SetPaused(bool p)
	{
		isPaused = p;
		if (isPaused)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	/// <summary>
	/// Suppresses scoring and the dragon's animation while time keeps running, as CStartRevive
	/// needs.
	/// </summary>
	public void SetPseudoPaused(bool p)
	{
		isPaused = p;
		dragon.PauseAnim(p);
	}

	public bool IsPaused()
	{
		return isPaused;
	}
	
	public bool IsTutorial()
	{
		return tutorial;
	}

	/// <summary>
	/// The multiplier rises only after more than nextEggsRequired eggs: with 2 required, the third
	/// egg raises it, resets the count and doubles the requirement to 4. Doubling stops once the
	/// requirement reaches 8. At MAX_MULTIPLIER the count is pinned at the requirement, so progress
	/// reads 1.
	/// </summary>
	internal void NotifyEggAdded()
	{
		eggsCollected++;
		if (eggsCollected > nextEggsRequired)
		{
			if (distMultiplier < MAX_MULTIPLIER)
			{
				distMultiplier++;
				eggsCollected = 0;
				if (nextEggsRequired < 8)
				{
					nextEggsRequired = nextEggsRequired << 1;
				}
			}
			else
			{
				eggsCollected = nextEggsRequired;
			}
		}
		guiManager.UpdateMultiplier(distMultiplier, MultiplierProgress);
		OnMissionUpdate(GameEnum.ChallengeType.COLLECT_EGG);
	}
	
	/// <summary>
	/// Restores the time scale so a destroy while paused does not leave time frozen, drops static
	/// listeners, reloads mission counts from saved progress and flushes any pending save.
	/// </summary>
	void OnDestroy()
	{
		Time.timeScale = 1;
		onModeChange = null;
		ResetMissionState();
		if (personalManager.AnyPendingSave)
		{
			personalManager.Save();
		}
	}
	
	/// <summary>
	/// On suspend during an active run, opens the pause menu; while the component is disabled, only
	/// time is frozen. On resume, only the disabled case is unpaused here; a paused run stays
	/// paused.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			if (!isPaused)
			{
				if (enabled)
				{
					if (mode != GameEnum.GameState.GAME_OVER)
					{
						guiManager.ShowPauseMenu(true);
						SetPaused(true);
					}
				}
				else
				{
					SetPaused(true);
				}
			}
		}
		else if (isPaused && !enabled)
		{
			SetPaused(false);
		}
	}

	/// <summary>
	/// Setting it clamps the value to MAX_MULTIPLIER and sets the eggs needed for the first step to
	/// 2 raised to that value, capped at 8: 1 gives 2, 2 gives 4, and 3 or more give 8.
	/// </summary>
	int StartMultiplier
	{
		get
		{
			return startMultiplier;
		}
		set
		{
			if (value > MAX_MULTIPLIER)
			{
				startMultiplier = MAX_MULTIPLIER;
			}
			else
			{
				startMultiplier = value;
			}
			if (startMultiplier < 4)
			{
				startEggsRequired = 1 << startMultiplier;
			}
			else
			{
				startEggsRequired = 8;
			}
		}
	}

	/// <summary>
	/// Replays eggCount eggs from multiplier 1 under the same rule as NotifyEggAdded to find the
	/// starting multiplier and partial progress. For 5 eggs, the third exceeds 2 and gives
	/// multiplier 2 needing 4, and eggs four and five leave 2 of 4. Counting stops once
	/// MAX_MULTIPLIER is reached.
	/// </summary>
	void UpdateMultiplier(int eggCount)
	{
		StartMultiplier = 1;
		int currCount = 0;
		
		while (eggCount > 0)
		{
			eggCount--;
			currCount++;
			if (currCount > startEggsRequired)
			{
				// Goes through both accessors, so each step also recomputes startEggsRequired.
				StartMultiplier++;
				currCount = 0;
				if (StartMultiplier == MAX_MULTIPLIER)
				{
					eggCount = 0;
				}
			}
		}
		
		startEggsCollected = currCount;
		nextEggsRequired = startEggsRequired;
		eggsCollected = startEggsCollected;
		
		distMultiplier = StartMultiplier;
		guiManager.UpdateMultiplier(distMultiplier, MultiplierProgress);
	}

	/// <summary>
	/// One row per mission level, read at index level - 1. Each row holds up to three missions
	/// separated by '|', and each mission has seven comma-separated integers that
	/// GetLevelMissions(string) parses in order.
	/// </summary>
	static string[] levelMissionStrings = {
		"0,200,0,1,0,1,400|1,50,0,1,0,1,400|3,1,3,1,0,1,1250",
		"0,500,1,1,1,1,300|1,65,1,1,0,1,300|4,4,2,1,1,0,1",
		"0,600,1,1,1,1,300|1,250,0,1,1,1,400|2,3,3,1,0,0,2",
		"0,700,1,1,1,1,300|1,95,0,1,0,1,400|3,8,3,1,1,1,1250",
		"0,800,0,1,1,1,400|1,110,1,1,0,1,300|3,5,3,1,0,1,1250",
		"0,900,1,1,1,1,300|1,400,1,1,1,1,300|2,8,3,1,1,0,2",
		"0,1000,1,1,1,1,300|2,7,2,1,0,0,1|3,7,2,1,0,1,1000",
		"0,1100,1,1,1,1,300|1,155,1,1,0,1,300|2,8,2,1,0,0,1",
		"0,1200,1,2,1,1,600|2,9,2,2,0,0,2|3,13,2,2,1,1,2000",
		"0,1300,0,2,1,1,800|1,600,0,2,1,1,800|2,12,2,2,1,0,2",
		"0,1400,0,2,1,1,800|2,13,2,2,1,0,2|3,11,3,2,0,1,2500",
		"0,1500,0,2,1,1,800|2,12,2,2,0,0,2|3,12,2,2,0,1,2000",
		"0,800,1,2,0,1,600|1,230,1,2,0,1,600|3,17,3,2,1,1,2500",
		"0,850,0,2,0,1,800|1,245,0,2,0,1,800|2,16,2,2,1,0,2",
		"0,1800,1,2,1,1,600|1,260,1,2,0,1,600|3,19,2,2,1,1,2000",
		"0,1900,0,3,1,1,1200|1,900,1,3,1,1,900|2,16,3,3,0,0,4",
		"0,1000,0,3,0,1,1200|1,290,1,3,0,1,900|4,17,3,3,0,0,4",
		"1,305,0,3,0,1,1200|2,18,2,3,0,0,3|4,20,3,3,1,0,4",
		"0,1100,0,3,0,1,1200|1,320,0,3,0,1,1200|4,19,2,3,0,0,3",
		"1,1100,0,3,1,1,1200|3,20,2,3,0,1,3000|4,22,2,3,1,0,3",
		"1,1150,1,3,1,1,900|3,21,2,3,0,1,3000|4,23,2,3,1,0,3",
		"1,1200,0,3,1,1,1200|2,22,2,3,0,0,3|3,22,2,3,0,1,3000",
		"2,25,3,4,1,0,5|3,27,3,4,1,1,5000|4,23,3,4,0,0,5",
		"1,395,1,4,0,1,1200|2,26,2,4,1,0,4|3,24,2,4,0,1,4000",
		"0,1400,1,4,0,1,1200|1,410,1,4,0,1,1200|4,25,2,4,0,0,4",
		"1,1400,1,4,1,1,1200|3,26,2,4,0,1,4000|5,26,4,2,0,0,3",
		"0,3000,0,4,1,1,1600|3,27,3,4,0,1,5000|4,27,2,4,0,0,4",
		"2,30,2,4,1,0,4|3,28,3,4,0,1,5000|5,28,4,2,0,0,3",
		"0,3200,1,4,1,1,1200|2,29,2,4,0,0,4|4,29,3,4,0,0,5",
		"0,3300,1,5,1,1,1500|1,1600,0,5,1,1,2000|2,32,2,5,1,0,5",
		"1,500,0,5,0,1,2000|3,31,2,5,0,1,5000|4,31,2,5,0,0,5",
		"2,34,2,5,1,0,5|3,32,3,5,0,1,6250|4,32,3,5,0,0,7",
		"1,1750,1,5,1,1,1500|3,37,3,5,1,1,6250|4,35,2,5,1,0,5",
		"0,1850,0,5,0,1,2000|3,34,2,5,0,1,5000|4,36,3,5,1,0,7",
		"1,560,1,5,0,1,1500|3,39,3,5,1,1,6250|5,35,4,3,0,0,5",
		"0,3900,0,5,1,1,2000|2,36,2,5,0,0,5|3,36,2,5,0,1,5000",
		"1,590,0,6,0,1,2400|2,39,3,6,1,0,8|5,39,4,3,1,0,5",
		"3,42,3,6,1,1,7500|4,40,3,6,1,0,8|5,38,4,3,0,0,5",
		"1,620,1,6,0,1,1800|2,39,2,6,0,0,6|3,39,2,6,0,1,6000",
		"0,4300,0,6,1,1,2400|4,42,2,6,1,0,6|5,40,4,3,0,0,5",
		"0,2200,0,6,0,1,2400|2,41,2,6,0,0,6|5,43,4,3,1,0,5",
		"2,44,2,6,1,0,6|3,42,3,6,0,1,7500|4,44,3,6,1,0,8",
		"1,680,1,6,0,1,1800|3,47,3,6,1,1,7500|5,43,4,3,0,0,5",
		"2,44,3,7,0,0,9|4,46,3,7,1,0,9|5,46,4,3,1,0,5",
		"1,2350,1,7,1,1,2100|3,45,2,7,0,1,7000|4,45,2,7,0,0,7",
		"2,46,3,7,0,0,9|3,46,3,7,0,1,8750|4,48,3,7,1,0,9",
		"2,49,2,7,1,0,7|3,51,3,7,1,1,8750|4,49,2,7,1,0,7",
		"1,755,1,7,0,1,2100|2,50,2,7,1,0,7|4,48,2,7,0,0,7",
		"2,51,3,7,1,0,9|3,53,3,7,1,1,8750|4,51,3,7,1,0,9",
		"1,2600,0,7,1,1,2800|3,54,3,7,1,1,8750|4,50,3,7,0,0,9",
		"1,2650,1,8,1,1,2400|3,51,2,8,0,1,8000|5,51,4,4,0,0,6",
		"1,815,0,8,0,1,3200|2,54,3,8,1,0,10|3,56,2,8,1,1,8000",
		"2,55,3,8,1,0,10|3,57,3,8,1,1,10000|4,53,2,8,0,0,8",
		"3,54,3,8,0,1,10000|4,56,2,8,1,0,8|5,54,4,4,0,0,6",
		"1,2850,0,8,1,1,3200|2,55,3,8,0,0,10|5,55,4,4,0,0,6",
		"1,875,0,8,0,1,3200|3,60,3,8,1,1,10000|4,56,3,8,0,0,10",
		"0,6000,1,8,1,1,2400|2,59,2,8,1,0,8|4,59,2,8,1,0,8",
		"2,60,2,9,1,0,9|3,62,2,9,1,1,9000|5,58,4,4,0,0,6",
		"3,63,3,9,1,1,11250|4,61,3,9,1,0,12|5,59,4,4,0,0,6",
		"0,3150,0,9,0,1,3600|3,64,2,9,1,1,9000|4,62,3,9,1,0,12",
		"0,3200,0,9,0,1,3600|3,65,3,9,1,1,11250|5,63,4,5,1,0,8",
		"0,3250,1,9,0,1,2700|3,62,2,9,0,1,9000|4,64,2,9,1,0,9",
		"1,980,1,9,0,1,2700|3,63,3,9,0,1,11250|4,65,3,9,1,0,12",
		"1,3300,1,9,1,1,2700|2,64,2,9,0,0,9|5,64,4,5,0,0,8",
		"0,3400,0,10,0,1,4000|3,69,3,10,1,1,12500|5,67,4,5,1,0,8",
		"1,3400,0,10,1,1,4000|3,66,2,10,0,1,10000|5,68,4,5,1,0,8",
		"2,67,3,10,0,0,13|3,71,3,10,1,1,12500|4,67,2,10,0,0,10",
		"2,68,3,10,0,0,13|3,68,2,10,0,1,10000|4,70,2,10,1,0,10",
		"1,3550,1,10,1,1,3000|3,69,2,10,0,1,10000|4,69,2,10,0,0,10",
		"0,7300,1,10,1,1,3000|2,72,3,10,1,0,13|4,72,2,10,1,0,10"
	};

	/// <summary>
	/// Indexed by the first locked dragon reported by PersonalManager; entry 0 is null, so that
	/// index gives no dragon mission.
	/// </summary>
	static GameMission[] dragonMissions = {
		null,
		new GameMission(GameEnum.ChallengeType.RUN, 200, GameEnum.ChallengeItem.DRAGON1, 1, false, true, 2500),
		new GameMission(GameEnum.ChallengeType.COLLECT_COIN, 300, GameEnum.ChallengeItem.DRAGON2, 1, true, true, 6000),
		new GameMission(GameEnum.ChallengeType.COLLECT_EGG, 5, GameEnum.ChallengeItem.DRAGON3, 1, false, false, 10),
		new GameMission(GameEnum.ChallengeType.TAKO_JUMP, 5, GameEnum.ChallengeItem.DRAGON_EGG0, 1, false, true, 20000),
		new GameMission(GameEnum.ChallengeType.SUPER_TAKO, 100, GameEnum.ChallengeItem.DRAGON_EGG1, 1, true, false, 30),
		new GameMission(GameEnum.ChallengeType.YAK_RIDE, 200, GameEnum.ChallengeItem.DRAGON_EGG2, 1, true, false, 50),
		new GameMission(GameEnum.ChallengeType.RUN, 5000, GameEnum.ChallengeItem.DRAGON_EGG3, 1, false, false, 80),
		new GameMission(GameEnum.ChallengeType.SUPER_TAKO, 150, GameEnum.ChallengeItem.DRAGON_OP0, 1, true, false, 100),
		new GameMission(GameEnum.ChallengeType.COLLECT_COIN, 800, GameEnum.ChallengeItem.DRAGON_OP1, 1, true, true, 150000),
		new GameMission(GameEnum.ChallengeType.RUN, 10000, GameEnum.ChallengeItem.DRAGON_OP2, 1, false, false, 150),
		new GameMission(GameEnum.ChallengeType.COLLECT_EGG, 10, GameEnum.ChallengeItem.DRAGON_OP3, 1, false, false, 200)
	};

	static GameMission currDragonMission;
	static GameMission[] currLevelMissions;

	/// <summary>
	/// Completion flags for level missions 0 to 2 in the current run.
	/// </summary>
	static bool[] levelMissionsCompleted = new bool[3];
	/// <summary>
	/// Slots 0 to 2 belong to the level missions and slot 3 to the dragon mission. For RUN missions
	/// the stored value leaves out the live distance, which GetMissionCount adds during a run.
	/// </summary>
	static int[] missionCounts = new int[4];	// current completion count

	/// <summary>
	/// Set when a level mission or the dragon mission has type RUN, so WaitResult adds the run's
	/// distance only when some mission tracks it.
	/// </summary>
	static bool anyRunMissionLevel;
	static bool anyRunMissionDragon;
	
	/// <summary>
	/// Yak rides and super takos in the current run, cleared by ResetMissionState and added to
	/// saved totals in UpdateSaveData.
	/// </summary>
	static int nYakRide;
	static int nSuperTako;
	
	/// <summary>
	/// Applies the starting coin pattern and moves NextPattern past it. Normally that is pattern 0,
	/// so pattern 1 follows at the first threshold; with GOAT staff it is the last pattern, and the
	/// setter then leaves no later threshold.
	/// </summary>
	internal void ResetCoinPattern()
	{
		if (personalManager.GetStaffType() == GameEnum.StaffType.GOAT)
		{
			NextPattern = coinPattern.Length - 1;
		}
		else
		{
			NextPattern = 0;
		}
		CoinController.SetCoinPattern(coinPattern[NextPattern]);
		NextPattern++;
	}

	internal void SetGoldCoinPattern()
	{
		CoinController.SetCoinPattern(coinPattern[coinPattern.Length - 1]);
	}

	internal void SetSilverCoinPattern()
	{
		CoinController.SetCoinPattern(new int[] {1, 1, 1});
	}

	internal void SetBronzeCoinPattern()
	{
		CoinController.SetCoinPattern(coinPattern[0]);
	}

	/// <summary>
	/// Restores the pattern most recently scheduled, index NextPattern - 1, after one of the
	/// temporary overrides above.
	/// </summary>
	internal void RevertCoinPattern()
	{
		CoinController.SetCoinPattern(coinPattern[NextPattern - 1]);
	}

	internal void OnPlay()
	{
		totalPlay++;
	}

	GameEnum.GameWorld runnerWorld;

	/// <summary>
	/// Sends through the analytics object found in Awake; the category is a fixed string with a
	/// platform suffix appended.
	/// </summary>
	static void LogEvent(string action, string label, long value)
	{
		string eventCategory = "Eyes on Dragon";
		eventCategory += " Android";
		GA.LogEvent(eventCategory, action, label, value);
	}

	/// <summary>
	/// The best distance is sent only if some run truly ended with a positive distance.
	/// </summary>
	void OnApplicationQuit()
	{
		LogEvent("Session", "Total Play", totalPlay);
		if (bestDistance > 0) {
			LogEvent("Session", "Best Distance", bestDistance);
		}
	}

	/// <summary>
	/// Levels at or above PersonalManager.MAX_MISSION_LEVEL have no missions and return null;
	/// otherwise level lv parses row lv - 1, so lv starts at 1.
	/// </summary>
	public static GameMission[] GetLevelMissions(int lv)
	{
		if (lv >= PersonalManager.MAX_MISSION_LEVEL)
		{
			return null;
		}
		return GetLevelMissions(levelMissionStrings[lv - 1]);
	}

	/// <summary>
	/// Chooses the mission for the first locked dragon, or none when the index is out of range,
	/// then resets slot 3 and notes whether the mission is a RUN mission.
	/// </summary>
	static void UpdateDragonMission()
	{
		int dr = personalManager.FirstLockedDragon();
		if (dr >= 0 && dr < dragonMissions.Length)
		{
			currDragonMission = dragonMissions[dr];
		}
		else
		{
			currDragonMission = null;
		}
		
		SetMissionCount(3, 0);
		anyRunMissionDragon = false;

		if (currDragonMission != null)
		{
			if (currDragonMission.missionType == GameEnum.ChallengeType.RUN)
			{
				anyRunMissionDragon = true;
			}
			else if (currDragonMission.missionType == GameEnum.ChallengeType.YAK_RIDE
					|| currDragonMission.missionType == GameEnum.ChallengeType.SUPER_TAKO)
			{
				if (currDragonMission.isCumulative)
				{
					int count;
					if (currDragonMission.missionType == GameEnum.ChallengeType.YAK_RIDE)
					{
						count = personalManager.GetYakRides();
					}
					else
					{
						count = personalManager.GetSuperTakos();
					}
					// Cumulative yak ride and super tako missions start from lifetime totals
					// capped at the target, and the capped value is also written back to saved
					// progress.
					if (count > currDragonMission.missionCount)
					{
						count = currDragonMission.missionCount;
					}
					personalManager.SetMissionCount(3, count);
					SetMissionCount(3, count);
				}
			}
		}
	}

	/// <summary>
	/// Clears completion flags and counts for slots 0 to 2, notes any RUN mission, and recomputes
	/// the starting multiplier through the scene instance.
	/// </summary>
	static void UpdateLevelMissions(int lv)
	{
		for (int i = 0; i < levelMissionsCompleted.Length; i++)
		{
			levelMissionsCompleted[i] = false;
			missionCounts[i] = 0;
		}
		
		anyRunMissionLevel = false;
		if (currLevelMissions != null)
		{
			for (int i = 0; i < currLevelMissions.Length; i++)
			{
				GameMission m = currLevelMissions[i];
				if (m.missionType == GameEnum.ChallengeType.RUN)
				{
					anyRunMissionLevel = true;
					break;
				}
			}
		}

		Singleton<GameManager>.Instance.UpdateMultiplier(lv - 1);
	}

	static void LoadLevelMissions(int lv)
	{
		currLevelMissions = GetLevelMissions(lv);
		UpdateLevelMissions(lv);
	}

	/// <summary>
	/// Reads the level from PersonalManager, so it follows the level that NextMissionLevel has just
	/// advanced.
	/// </summary>
	static void NextLevelMissions()
	{
		int lv = personalManager.MissionLevel;
		currLevelMissions = GetLevelMissions(lv);
		UpdateLevelMissions(lv);
	}

	/// <summary>
	/// Ids 0 to 2 give level missions and 3 gives the dragon mission; any other id, or a level slot
	/// when no level missions are loaded, gives null.
	/// </summary>
	public static GameMission GetMission(int missionId)
	{
		if (missionId < 0 || missionId > 3)
		{
			return null;
		}
		GameMission mission = null;
		if (missionId == 3)
		{
			mission = currDragonMission;
		}
		else if (currLevelMissions != null)
		{
			mission = currLevelMissions[missionId];
		}
		return mission;
	}

	public static GameMission GetDragonMission(int dragonIdx)
	{
		if (dragonIdx < 0 || dragonIdx >= dragonMissions.Length)
		{
			return null;
		}
		return dragonMissions[dragonIdx];
	}

	/// <summary>
	/// Only for ids 0 to 2, since the completion array has three entries. The count used includes
	/// live distance for RUN missions; once it reaches the target, it is clamped and stored
	/// together with the completion flag.
	/// </summary>
	public static bool CheckMissionCompleted(int levelMissionId)
	{
		bool completed = IsLevelMissionCompleted(levelMissionId);
		if (!completed)
		{
			GameMission mission = GetMission(levelMissionId);
			if (mission != null)
			{
				int currCount = GetMissionCount(levelMissionId);
				if (currCount >= mission.missionCount)
				{
					currCount = mission.missionCount;
					SetMissionCount(levelMissionId, currCount);
					SetLevelMissionCompleted(levelMissionId);
					completed = true;
				}
			}
		}
		return completed;
	}

	/// <summary>
	/// Clamps the dragon count to its target once reached but sets no flag; completion is reported
	/// only through the return value.
	/// </summary>
	public static bool CheckDragonMissionCompleted()
	{
		if (currDragonMission != null)
		{
			int count3 = GetMissionCount(3);
			if (count3 >= currDragonMission.missionCount)
			{
				count3 = currDragonMission.missionCount;
				SetMissionCount(3, count3);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// While the run is not over, RUN missions show the stored count plus the floored current
	/// distance, capped at the target: stored 300 with distance 250 and target 500 gives 500.
	/// </summary>
	public static int GetMissionCount(int missionId)
	{
		int count = missionCounts[missionId];
		if (!Singleton<GameManager>.instance.gameOver)
		{
			GameMission mission = GetMission(missionId);
			if (mission != null)
			{
				if (mission.missionType == GameEnum.ChallengeType.RUN)
				{
					count += Singleton<GameManager>.instance.Distance;
					if (count > mission.missionCount)
					{
						count = mission.missionCount;
					}
				}
			}
		}
		return count;
	}

	public static void SetMissionCount(int missionId, int count) {
		missionCounts[missionId] = count;
	}

	public static bool IsLevelMissionCompleted(int levelMissionId)
	{
		return levelMissionsCompleted[levelMissionId];
	}

	public static void SetLevelMissionCompleted(int levelMissionId)
	{
		levelMissionsCompleted[levelMissionId] = true;
	}

	public static void NextMissionLevel()
	{
		personalManager.NextMissionLevel();
		NextLevelMissions();
	}

	public static void NextDragonMission()
	{
		personalManager.ResetDragonMission();
		UpdateDragonMission();
	}
	
	/// <summary>
	/// Adds count to the first level mission of the given type and to the dragon mission when it
	/// matches, clamping each at its target. The level loop stops at the first mission of that type
	/// even if that mission is already completed. Yak rides and super takos are tallied for the run
	/// whether or not any mission tracks them.
	/// </summary>
	public static void OnMissionUpdate(GameEnum.ChallengeType type, int count = 1)
	{
		if (type == GameEnum.ChallengeType.YAK_RIDE)
		{
			nYakRide++;
		}
		else if (type == GameEnum.ChallengeType.SUPER_TAKO)
		{
			nSuperTako++;
		}

		if (currLevelMissions != null)
		{
			for (int i = 0; i < currLevelMissions.Length; i++)
			{
				GameMission m = currLevelMissions[i];
				
				if (m.missionType == type)
				{
					if (!IsLevelMissionCompleted(i))
					{
						int currCount = missionCounts[i];
						currCount += count;
						if (currCount >= m.missionCount)
						{
							currCount = m.missionCount;
							SetLevelMissionCompleted(i);
						}
						SetMissionCount(i, currCount);
					}
					break;
				}
			}
		}
		if (currDragonMission != null && currDragonMission.missionType == type)
		{
			int currCount = missionCounts[3];
			if (currCount < currDragonMission.missionCount)
			{
				currCount += count;
				if (currCount >= currDragonMission.missionCount)
				{
					currCount = currDragonMission.missionCount;
				} 
				SetMissionCount(3, currCount);
			}
		}
	}

	/// <summary>
	/// Builds the start-of-run state from saved progress: completion flags are copied, cumulative
	/// or already completed missions resume from saved counts, and the rest start at 0.
	/// </summary>
	void ResetMissionState()
	{
		nYakRide = 0;
		nSuperTako = 0;
		
		for (int i = 0; i < levelMissionsCompleted.Length; i++)
		{
			levelMissionsCompleted[i] = personalManager.IsLevelMissionCompleted(i);
		}

		if (currLevelMissions != null)
		{
			for (int i = 0; i < currLevelMissions.Length; i++)
			{
				GameMission m = currLevelMissions[i];

				if (m.isCumulative || IsLevelMissionCompleted(i))
				{
					SetMissionCount(i, personalManager.GetMissionCount(i));
				}
				else
				{
					SetMissionCount(i, 0);
				}
			}
		}
		
		if (currDragonMission != null)
		{
			if (currDragonMission.isCumulative)
			{
				SetMissionCount(3, personalManager.GetMissionCount(3));
			}
			else
			{
				SetMissionCount(3, 0);
			}
		}
	}

	/// <summary>
	/// Adds the run's yak ride and super tako tallies and saves newly completed flags without
	/// clearing saved ones. Counts are stored only for cumulative missions, since the others
	/// restart each run.
	/// </summary>
	void UpdateSaveData()
	{
		personalManager.AddSuperTako(nSuperTako);
		personalManager.AddYakRide(nYakRide);

		for (int i = 0; i < levelMissionsCompleted.Length; i++)
		{
			if (!personalManager.IsLevelMissionCompleted(i) && levelMissionsCompleted[i])
			{
				personalManager.SetLevelMissionCompleted(i);
			}
		}

		if (currLevelMissions != null)
		{
			for (int i = 0; i < currLevelMissions.Length; i++)
			{
				if (currLevelMissions[i].isCumulative)
				{
					personalManager.SetMissionCount(i, missionCounts[i]);
				}
			}
		}

		if (currDragonMission != null)
		{
			if (currDragonMission.isCumulative)
			{
				personalManager.SetMissionCount(3, missionCounts[3]);
			}
		}
	}

	/// <summary>
	/// Relies on enum declaration order: every GameState declared from FLAP through JJD counts as a
	/// mini-game.
	/// </summary>
	bool IsMiniGame(GameEnum.GameState state)
	{
		return (state >= GameEnum.GameState.FLAP && state <= GameEnum.GameState.JJD);
	}

	public void OnStartBurn(bool burn)
	{
		dragon.OnStartBurn(burn);
	}

	/// <summary>
	/// Mini-games keep their own music; otherwise the current world's track for the new season
	/// plays.
	/// </summary>
	public void OnChangeSeason(GameEnum.SeasonType season)
	{
		if (!IsMiniGame(mode))
		{
			ChangeBGM(runnerWorld, season);
		}
	}

	/// <summary>
	/// Outside mini-games, switches to the new world's music; it also schedules the next world
	/// change and informs the GUI.
	/// </summary>
	public void OnRunnerWorldChanged(GameEnum.GameWorld world)
	{
		runnerWorld = world;
		if (!IsMiniGame(mode))
		{
			ResetBGM();
		}

		UpdateNextWorldDistance();
		guiManager.OnRunnerWorldChanged(world);
	}

	void ResetBGM()
	{
		ChangeBGM(runnerWorld, Singleton<SeasonManager>.Instance.CurrentSeason);
	}

	/// <summary>
	/// Each listed world has one track for summer and one for every other season; a world with no
	/// case here leaves the current music playing.
	/// </summary>
	static void ChangeBGM(GameEnum.GameWorld world, GameEnum.SeasonType season)
	{
		SoundManager sm = Singleton<SoundManager>.Instance;
		switch (world)
		{
			case GameEnum.GameWorld.Normal:
				sm.PlayBGM(season == GameEnum.SeasonType.SUMMER ? 1 : 2);
				break;
			case GameEnum.GameWorld.Candy:
				sm.PlayBGM(season == GameEnum.SeasonType.SUMMER ? 3 : 4);
				break;
			case GameEnum.GameWorld.Ruins:
				sm.PlayBGM(season == GameEnum.SeasonType.SUMMER ? 5 : 6);
				break;
		}
	}

	/// <summary>
	/// Simulates lv - 1 eggs under the NotifyEggAdded rule to get a fractional multiplier (steps
	/// plus progress), then subtracts the current starting value. 5 eggs give 2 + 2/4 = 2.5, so
	/// from a start of 2 + 1/4 the result is 0.25.
	/// </summary>
	public float GetMultiplierIncrease(int lv)
	{
		int numEggs = lv - 1;
		int numMult = 1;
		int currCount = 0;
		int mult = 1 << numMult;

		while (numEggs > 0)
		{
			numEggs--;
			currCount++;
			if (currCount > mult)
			{
				numMult++;
				if (numMult < 4)
				{
					mult = 1 << numMult;
				}
				else
				{
					mult = 8;
				}
				currCount = 0;
				if (numMult == MAX_MULTIPLIER)
				{
					numEggs = 0;
				}
			}
		}

		float currMult = numMult + (float)currCount / mult;
		
		float prevMult = StartMultiplier;
		prevMult += (float)startEggsCollected / startEggsRequired;

		return currMult - prevMult;
	}

	/// <summary>
	/// Splits the row on '|' into missions and each mission on ',' into seven integers passed to
	/// GameMission in order. Field 0 is cast to ChallengeType, field 2 plus one to ChallengeItem,
	/// and fields 4 and 5 become true when positive. Fewer than three missions leave null slots;
	/// more than three overrun the array; a malformed number makes int.Parse throw.
	/// </summary>
	static GameMission[] GetLevelMissions(string strLevelMissions)
	{
		GameMission[] levelMissions = new GameMission[3];
		char[] missionSeparator = {'|'};
		char[] fieldSeparator = {','};
		string[] strMissions = strLevelMissions.Split(missionSeparator);
		for (int i = 0; i < strMissions.Length; i++)
		{
			string[] strMission = strMissions[i].Split(fieldSeparator);
			levelMissions[i] = new GameMission((GameEnum.ChallengeType)(int.Parse(strMission[0])),
						int.Parse(strMission[1]), (GameEnum.ChallengeItem)(1 + int.Parse(strMission[2])),
						int.Parse(strMission[3]), int.Parse(strMission[4]) > 0, int.Parse(strMission[5]) > 0,
						int.Parse(strMission[6]));
		}
		return levelMissions;
	}
}
