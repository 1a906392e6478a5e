/*
 * Drives the player character of a Unity endless runner: TouchManager taps and swipes become lane
 * changes, jumps, slides and season casts, and each FixedUpdate moves whichever
 * CharacterController is the current runner. The runnerTransform, runnerController and
 * runnerAnimation trio is swapped between the tako, the super tako used while flying and the yak
 * handed out by MapManager. Most movement and collision code therefore acts on the active body,
 * while tako-only clips, faces and colliders still target takoTransform. Mode flags for flying,
 * landing, tako jump, yak ride, flappy, JJD and cupid choose the movement routine and which inputs
 * are ignored. Each mode has an Enter or Pre coroutine that fades, repositions and sets the
 * GameManager state, and an Exit path that restores lastPos, lastVelocity and the standing
 * collider. Reset prepares a fresh run and Revive restores one after death; both resubscribe to
 * MapManager.OnWorldChanged, which the stop and crash paths remove.
 */
using System;
using UnityEngine;
using System.Collections;

public class RunnerController : MonoBehaviour {
	#region Delegate
	/// <summary>
	/// Signature for listeners added through AddOnStaffChangedListener; ChangeStaff calls them with
	/// the new staff after the model swap and GUI update.
	/// </summary>
	public delegate void OnStaffChanged(GameEnum.StaffType type);
	#endregion

	#region Face
	/// <summary>
	/// Indices into takoFaceTex, filled in this order in Awake; SetTakoFace ignores any index
	/// outside the array bounds.
	/// </summary>
	public const int FACE_NORMAL = 0;
	public const int FACE_SLEEP = 1;
	public const int FACE_SHOCK = 2;
	public const int FACE_PANIC = 3;
	public const int FACE_HURT = 4;
	public const int FACE_BURN = 5;
	#endregion

	#region Const
	// Prices
	const int COST_CHANGE_SEASON = 100;

	// Mana
	const int DEFAULT_MANA_CAPACITY = 100;
	const float DEFAULT_MANA_RATE_PER_SECOND = 2f;

	// Time
	const float DELAY_MANA_RATE = 0.2f;
	/// <summary>
	/// Reset assigns this as manaRate, but the ChangeStaff call later in Reset replaces it with the
	/// staff's rate. RegenMana adds manaRate once every DELAY_MANA_RATE seconds, so a rate of 1.2
	/// gives 6 mana per second and fills the 100 capacity from empty in about 17 seconds, which is
	/// enough for one season cast.
	/// </summary>
	const float DEFAULT_MANA_RATE = 0.4f;

	// Channels
	const int CHANNEL_JUMP = 6;
	/// <summary>
	/// Channel numbers passed to SoundManager.PlaySFX. Jump, crash, fall, slide and flap sounds all
	/// share CHANNEL_JUMP, while lane-change, yak-ride and unable-cast sounds share
	/// CHANNEL_CHANGE_LANE.
	/// </summary>
	const int CHANNEL_CHANGE_LANE = 5;
	const int CHANNEL_CAST = 0;

	// Movement	
	internal const float FLY_SPEED_Z = 0.6f;
	/// <summary>
	/// Displacement per physics step, handed straight to CharacterController.Move. x is the lateral
	/// speed used only during a lane change, y is a small downward push that keeps the controller
	/// grounded, and z is the base forward speed that scales the Run clip.
	/// </summary>
	internal static readonly Vector3 NORMAL_VELOCITY = new Vector3(0.6f, -0.1f, 0.7f);
	/// <summary>
	/// Forward speed cap applied only when Accelerate receives a positive value.
	/// </summary>
	public const float MAX_SPEEDZ = 0.9f;
	/// <summary>
	/// Upward speed of a normal jump. Jump refuses to jump while jumpSpeed, which negative
	/// Accelerate calls lower, is under half of this (0.45).
	/// </summary>
	const float JUMP_SPEED_NORMAL = 0.90000004f;

	// Boundaries 
	const float LIMIT_X = 4f;	
	/// <summary>
	/// LIMIT_X is the half-width of the track, so outer lanes sit at x -4 and 4. LIMIT_Y is the
	/// height below which UpdateMovementNormal declares death by falling.
	/// </summary>
	const float LIMIT_Y = -6f;
	/// <summary>
	/// Snap tolerance used for the centre lane when dxLast is also zero.
	/// </summary>
	const float EPSILON = 0.5f;

	// Animations
	const float ANIM_RUN_SPEED = 1.5f;

	// Jump
	const float JUMP_SPEED_TAKOJUMP = 1.6f;
	/// <summary>
	/// Bounce speeds for the tako jump pogo and for jumping on the yak; Jump and JumpSpring add 0.1
	/// to them, and Flap uses the yak value unchanged.
	/// </summary>
	const float JUMP_SPEED_YAK = 1.2f;

	// Fly
	const float FLY_SPEED_Y = 0.5f;
	/// <summary>
	/// Vertical speed during landing after flight or after catching the dragon.
	/// </summary>
	const float LANDING_SPEED_Y = -0.7f;
	/// <summary>
	/// FlyCoroutine climbs until this height. Along the way it tilts the runner toward 90 degrees
	/// on x in proportion to y divided by this value.
	/// </summary>
	internal const float FLY_POSY = 20f;
	/// <summary>
	/// Seconds of level flight. A downward swipe while flying sets flyingTime to this value, which
	/// ends the flight at the next check.
	/// </summary>
	const float FLY_DURATION = 6f;

	// Yak ride
	readonly static Vector3 YAKRIDE_CENTER = new Vector3(0f, 0.8f, 0f);
	/// <summary>
	/// The mounted tako is kept this far above and behind the yak every FixedUpdate.
	/// </summary>
	const float YAKRIDE_OFFSETY = 2.5f;
	const float YAKRIDE_OFFSETZ = -0.5f;

	// Tako jump
	const float TAKOJUMP_TIME = 31f;	
	/// <summary>
	/// Scale from device tilt to z speed in tako jump: a tilt reading of 0.5 moves 0.5 units per
	/// physics step.
	/// </summary>
	const float TAKOJUMP_SPD = 1f;

	// Speed
	const float MIN_SPEED = 0.3f;

	// Double tap
	const float doubleTapTime = 0.25f;
	/// <summary>
	/// Second tap limits for ChangeSeason: within 0.25 seconds and less than 50 units away,
	/// compared as a squared distance of 2500.
	/// </summary>
	const float maxSqrDistance = 2500f;

	// Flappy Tako
	const float FLAP_HEIGHT = 4f;
	/// <summary>
	/// Collider shape for the flappy ride, applied by PreFlap and replaced with the defaults in
	/// ExitFlap.
	/// </summary>
	readonly static Vector3 FLAP_CENTER = new Vector3(0f, 0.4f, 0f);

	// Default dimension
	const float DEFAULT_RADIUS = 0.8f;
	/// <summary>
	/// Standing collider restored after slides, mini games, revives and resets.
	/// </summary>
	const float DEFAULT_HEIGHT = 2.8f;
	const float DEFAULT_STEPOFFSET = 0.5f;
	readonly static Vector3 DEFAULT_CENTER = new Vector3(0f, 1.4f, 0f);
	/// <summary>
	/// Reset and Awake place the tako at START_POS; Play then moves it to x 0.
	/// </summary>
	readonly static Vector3 START_POS = new Vector3(-1f, 0f, 16f);
	readonly static Vector3 DEFAULT_EULER = Vector3.zero;

	// Slide dimension
	readonly static Vector3 SLIDE_CENTER = new Vector3(0f, 0.8f, 0f);
	/// <summary>
	/// Short collider used while sliding.
	/// </summary>
	const float SLIDE_RADIUS = 0.8f;
	const float SLIDE_HEIGHT = 1.6f;
	/// <summary>
	/// SlideDuration subtracts half the forward speed from this, so faster runners slide for less
	/// time: at 0.7 the loop lasts 0.35 seconds.
	/// </summary>
	const float SLIDE_BASEDURATION = 0.7f;

	// Tako jump dimension
	readonly static Vector3 TAKO_JUMP_CENTER = new Vector3(0f, 1.9f, 0f);
	/// <summary>
	/// Taller collider used while the pogo is shown in tako jump.
	/// </summary>
	const float TAKO_JUMP_RADIUS = 0.8f;
	const float TAKO_JUMP_HEIGHT = 3.8f;

	/// <summary>
	/// Rotation WaitOnMainMenu gives the tako while it idles on the menu.
	/// </summary>
	readonly static Vector3 MAIN_MENU_EULER = new Vector3(0f, 47f, 0f);

	// JJD
	const float JJD_START_Y = 1.6f;

	// Delay
	const float DELAY_TAKO_JUMP = 2f;

	// Cupid
	const float CUPID_Y = 4f;
	/// <summary>
	/// CEnterCupid rises to this height over one second while ramping forward speed from 0 to
	/// CUPID_SPEED.
	/// </summary>
	const float CUPID_SPEED = 1f;
	#endregion

	#region Field

	/// <summary>
	/// Set by Fly before the suit change and cleared when flight starts or in ResetState, so a
	/// second phone trigger during the transformation is ignored.
	/// </summary>
	private bool flyingTriggered;
	/// <summary>
	/// True while the flight transformation and climb run. It suppresses grounding changes,
	/// gravity, Accelerate, casting and the jump clips.
	/// </summary>
	private bool isChangeSuit;

	/// <summary>
	/// Charges granted by a pickup, read from PersonalManager upgrades in UpdatePowerUp; a pickup
	/// refills to these values rather than adding to them.
	/// </summary>
	private int maxBarrierCount;
	private int maxDoubleJumpCount;

	/// <summary>
	/// Remaining charges, normally changed through the BarrierCount and DoubleJumpCount properties
	/// so their effects follow the count.
	/// </summary>
	private int barrierCount;
	private int doubleJumpCount;

	/// <summary>
	/// True for the 0.6 seconds of AnimateCast. Slides, swipe clips and the return to Run wait for
	/// it to clear.
	/// </summary>
	private bool isCasting;

	private bool chest;

	/// <summary>
	/// Kept between 0 and manaCapacity: AddMana clamps at the top, and ChangeSeason only spends
	/// when at least 100 is available.
	/// </summary>
	private int manaCapacity;
	private float manaRate;
	private float mana;

	// SFX	
	AudioClip jumpSFX;
	AudioClip takoJumpSFX;	
	AudioClip crashSFX;
	AudioClip fallSFX;
	AudioClip changeLaneSFX;
	AudioClip slideSFX;
	AudioClip castSFX;
	AudioClip unableCastSFX;
	AudioClip takeItemSFX;
	AudioClip yakRideSFX;
	AudioClip yakJumpSFX;
	// Flappy Tako
	AudioClip flapSFX;
	AudioClip fallMiniGameSFX;
	// Fly
	AudioClip dragonEscapeSFX;
	/// <summary>
	/// Loaded on first use rather than in Awake.
	/// </summary>
	AudioClip barrierBrokenSFX;
	AudioClip catchCoinSFX;

	/// <summary>
	/// Resolved in Start, so code running from Awake cannot use it.
	/// </summary>
	private GameManager gameManager;
	private SoundManager soundManager;

	/// <summary>
	/// The tako's own body. Tako clips, faces and colliders always use these, even when another
	/// body is the runner.
	/// </summary>
	private Transform takoTransform;
	private CharacterController takoController;
	private Animation takoAnimation;
	private Renderer[] takoRenderer;

	/// <summary>
	/// The body that movement, collisions and most clip changes act on; it is the tako, the super
	/// tako or the yak depending on the mode.
	/// </summary>
	private Transform runnerTransform;
	private CharacterController runnerController;
	private Animation runnerAnimation;
	/// <summary>
	/// Particle system taken from the yak on mounting; it plays while the yak is on the ground.
	/// </summary>
	private ParticleSystem runParticleFX;

	/// <summary>
	/// Speed to return to after a mode or a death. UpdateLastVelocity saves it before leaving
	/// normal running, and exit coroutines, Revive and CStopCupid restore it.
	/// </summary>
	private Vector3 lastVelocity;
	/// <summary>
	/// Displacement per physics step rather than per second, because FixedUpdate passes it directly
	/// to Move.
	/// </summary>
	private Vector3 velocity;

	/// <summary>
	/// Durations and remaining seconds of timed power-ups. UsePowerUp indexes them with the PowerUp
	/// value cast to int, while the property setters clear slot 0 for magnet and slot 1 for coin
	/// x2.
	/// </summary>
	private int[] powerUpTime = new int[2];
	private float[] powerUpTimer = new float[2];

	private bool[] powerUp = new bool[2];

	/// <summary>
	/// True while moving toward the lane held in dx; the snap logic in UpdateMovementNormal clears
	/// it on arrival.
	/// </summary>
	private bool changeLane;

	private bool isSliding;
	private bool isJump;

	/// <summary>
	/// Lane counter: a left swipe decrements it, a right swipe increments it, and 0 is the centre.
	/// dxLast keeps the value before the latest change so the snap logic knows which side the
	/// runner came from.
	/// </summary>
	private int dx;
	private int dxLast;

	/// <summary>
	/// Each coin adds 0.1 mana, so a doubled 10-coin award adds 2.
	/// </summary>
	private float coinManaRate = 0.1f;

	/// <summary>
	/// Cached grounded state; the movement routines react only when it changes, so landing logic
	/// runs once per touchdown.
	/// </summary>
	private bool isCollideBelow;
	private bool crash;
	private bool isStop;

	private GameEnum.StaffType staff;

	private int coins;
	private int eggs;
	private int diamonds;

	/// <summary>
	/// isFlying covers the climb and level flight; isLanding covers the descent until ground
	/// contact, where CChangeToTako swaps bodies back.
	/// </summary>
	private bool isFlying;
	private bool isLanding;
	private float flyingTime;

	// Flappy Tako
	private bool flapping;
	/// <summary>
	/// isFlap covers the whole flappy mode including fades; flapping is true only while the player
	/// controls the glide and taps make flaps.
	/// </summary>
	private bool isFlap;	

	/// <summary>
	/// isYakRide covers the whole ride. isRidingYak turns false when the tako is thrown off, so the
	/// tako stops following the yak.
	/// </summary>
	private bool isTakoJump;
	private bool isYakRide;
	private bool isRidingYak;

	/// <summary>
	/// Play window of tako jump: z is clamped between start and end, and falling below startY ends
	/// the mini game.
	/// </summary>
	private float takoJump_startZ;
	private float takoJump_endZ;
	private float takoJump_startY;
	private float takoJumpTimer;

	/// <summary>
	/// Position saved when entering yak ride, tako jump, flappy or JJD; tako jump, flappy and JJD
	/// put the runner back here on exit.
	/// </summary>
	private Vector3 lastPos;
	
	/// <summary>
	/// Time and position of the previous tap, used by OnTap to detect a double tap.
	/// </summary>
	private float lastTapTime;
	private Vector2 lastTapPos;

	/// <summary>
	/// Super tako body used during flight; it is instantiated hidden in Awake and swapped in by
	/// ChangeToSuperTako.
	/// </summary>
	private Transform superTakoTransform;
	private Transform superTakoDragonParent;
	private CharacterController superTakoController;
	private Animation superTakoAnimation;
	private Material takoFaceMat;
	private Texture[] takoFaceTex;
	private Material superTakoFaceMat;
	private Texture[] superTakoFaceTex;

	private GameObject superFXObject;
	private AudioSource superSFX;

	private GameObject flappyObject;
	private Animation flappyAnimation;

	/// <summary>
	/// Floating award popups; there is one of each, and CShowPlusObject reuses it for every award.
	/// </summary>
	private GameObject plus10Object;
	private GameObject plus50Object;
	private Vector3 defaultPlusPos;

	private GameObject pogoObject;

	private ParticleSystem castParticleFX;
	private ParticleSystem castSnowParticleFX;
	private ParticleSystem barrierFX;
	private ParticleSystem barrierBrokenFX;
	private ParticleSystem doubleJumpFX;

	private GameEnum.GameOverType gameOverType;

	/// <summary>
	/// Staff models indexed by StaffType. Only LEVEL1 is found on the model; ChangeStaff
	/// instantiates the others on first use.
	/// </summary>
	private Transform takoRightArm;
	private GameObject[] staffs;

	private ParticleSystem candySplashFX;

	/// <summary>
	/// Marks that the current airtime already used the extra jump, so only one extra jump happens
	/// before touching down.
	/// </summary>
	private bool doubleJump;
	/// <summary>
	/// Jump strength, lowered by negative Accelerate calls and reset by Revive, Reset and
	/// CRestoreSpeed.
	/// </summary>
	private float jumpSpeed;

	/// <summary>
	/// True during the fade into tako jump, so IsTakoJump and CRestoreSpeed see the mode before
	/// isTakoJump is set.
	/// </summary>
	private bool isPreTakoJump;	

	private GameObject wingObject;

	/// <summary>
	/// When true, UsePowerUp stops counting down the timers while their effects stay active.
	/// </summary>
	private bool pausePowerUp;
	/// <summary>
	/// Per-action input gates; the tutorial methods and EnableInput set them, and each action
	/// checks its own flag.
	/// </summary>
	private bool allowChangeLane, allowCast, allowJump, allowSlide;

	/// <summary>
	/// Next z the flappy runner must pass while moving toward negative z to earn 10 coins; each
	/// pass moves it 20 units further.
	/// </summary>
	private float zCheckpoint;
	/// <summary>
	/// True during the flappy fade-in, when UpdateMovementFlap does nothing.
	/// </summary>
	private bool firstFlap;

	/// <summary>
	/// Timer shared by both award popups; restarting a popup resets it.
	/// </summary>
	private float plusTime;
	private float plusDur;

	private bool isPreJJD;
	private bool isJJD;

	/// <summary>
	/// Forward speed on arrival at candy ground, which CRestoreSpeed lerps back to after the runner
	/// has been slowed.
	/// </summary>
	private float preCandySpeedZ;
	private bool restoringSpeed;

	/// <summary>
	/// Set by OnWorldChanged. The next downward Ground contact that belongs to newWorld applies the
	/// world switch and clears checkGround.
	/// </summary>
	private GameEnum.GameWorld newWorld;
	private bool checkGround;
	private bool isCandyGround;

	private bool waitOnMainMenu;
	string idleAnim = "Chest Idle";
	/// <summary>
	/// Random clips CWaitOnMainMenu plays between idles.
	/// </summary>
	string[] oneShotIdleAnimations = {
		"Chest Confuse 1", "Chest Confuse 2", "Chest Confuse 3"
	};

	// Costume
	private GameObject santaHatObject;
	/// <summary>
	/// Hats instantiated on first use under the head bone; showing one hides the others.
	/// </summary>
	private GameObject newYearHatObject;
	private GameObject bdayHatObject;

	private Transform takoHeadTransform;

	// Cupid mini game
	private Cupid cupid;
	/// <summary>
	/// True from the end of the wing pop until ExitCupid. While it is set, movement skips gravity
	/// and grounding speed changes, and lane changes stay within the outer lanes.
	/// </summary>
	private bool cupidMiniGame;
	private Transform heartFXTransform;
	private ParticleSystem heartFX;

	private AudioClip heartShotSFX;

	private Texture valentineFlyFXTex;
	/// <summary>
	/// Count of arrow hits in the current cupid game, reset by EnterCupid.
	/// </summary>
	private int arrowHitCount;

	/// <summary>
	/// False from the start of level flight until CChangeToTako finishes, so CEnterCupid waits
	/// until the landing is complete.
	/// </summary>
	private bool flyFinished;
	/// <summary>
	/// Handle to the running heart particle coroutine so a new hit can stop the previous one.
	/// </summary>
	IEnumerator playRoutine;

	private GameObject flyFX;
	private GUITexture flyFXTexture;
	#endregion

	#region Event
	/// <summary>
	/// Listeners registered through AddOnStaffChangedListener and dropped in OnDestroy.
	/// </summary>
	private event OnStaffChanged onStaffChangedEvents;
	#endregion

	#region Property	
	// PowerUp
	private bool UseMagnet {
		// Reads the magnet slot of the powerUp array through the enum value.
		get {
			return powerUp[(int)GameEnum.PowerUp.MAGNET];
		}

		set {
			powerUp[(int)GameEnum.PowerUp.MAGNET] = value;

			// Keeps CoinController's magnet in step with the flag on every assignment.
			CoinController.SetMagnet(value);
			
			// Clearing the flag also zeroes the remaining time, so GetPowerUpTime reports zero and
			// a running UsePowerUp loop exits on its next frame.
			if(!value && powerUpTimer[0] > 0)
				this.powerUpTimer[0] = 0;
		}
	}

	/// <summary>
	/// Coin x2 flag read by AddCoin; clearing it zeroes slot 1 of the timer in the same way as the
	/// magnet.
	/// </summary>
	private bool UseCoinX2 {
		get {
			return powerUp[(int)GameEnum.PowerUp.COIN_X2];
		}

		set {
			powerUp[(int)GameEnum.PowerUp.COIN_X2] = value;

			if(!value && powerUpTimer[1] > 0)
				this.powerUpTimer[1] = 0;
		}
	}

	internal bool IsYakRide {
		get {
			return isYakRide;
		}
	}


	/// <summary>
	/// Out-of-range face ids are ignored rather than throwing.
	/// </summary>
	internal void SetTakoFace(int faceId) {
		if(faceId >= 0 && faceId < takoFaceTex.Length)
			takoFaceMat.mainTexture = takoFaceTex[faceId];
	}


	/// <summary>
	/// Copies upgrade levels into power-up durations and charge maxima. They take effect at the
	/// next pickup, when SetPowerUp and UsePowerUp read them.
	/// </summary>
	internal void UpdatePowerUp() {
		PersonalManager pm = PersonalManager.Instance;

		this.powerUpTime[0] = pm.GetUpgradeValue(GameEnum.PowerUp.MAGNET);
		this.powerUpTime[1] = pm.GetUpgradeValue(GameEnum.PowerUp.COIN_X2);		

		this.maxBarrierCount = pm.GetUpgradeValue(GameEnum.PowerUp.BARRIER);
		this.maxDoubleJumpCount = pm.GetUpgradeValue(GameEnum.PowerUp.DOUBLE_JUMP);
	}
	#endregion

	#region Init
	/// <summary>
	/// Caches the tako's components and bones, loads sounds and face textures, and instantiates the
	/// hidden super tako and popups. The runner starts as the tako at START_POS.
	/// </summary>
	private void Awake() {
		this.takoTransform = this.transform;
		this.takoController = this.GetComponent<CharacterController>();
		this.takoAnimation = this.GetComponent<Animation>();

		this.takoRenderer = this.GetComponentsInChildren<Renderer>();

		// sharedMaterial is used, so changing this texture changes the material asset itself, and
		// every renderer using that material shows the new face.
		this.takoFaceMat = takoTransform.Find("FaceTako").renderer.sharedMaterial;

		// Staff
		this.takoRightArm = takoTransform.
			Find("ArmaTako").Find("Base").
			Find("Body2").Find("Body1").
			Find("SholdR").Find("ArmR").
			Find("HandR");
		// Sized to hold every StaffType slot; only LEVEL1 is filled here from the hand bone.
		this.staffs = new GameObject[11];
		this.staffs[(int)GameEnum.StaffType.LEVEL1] =
			this.takoRightArm.Find("level1").gameObject;
		this.castSnowParticleFX =
			takoTransform.Find("CastSnowParticleFX").particleSystem;
		this.castParticleFX =
			this.takoRightArm.Find("CastParticleFX").particleSystem;

		// Barrier
		this.barrierFX = takoTransform.Find("BarrierFX").particleSystem;
		this.barrierBrokenFX = takoTransform.Find("BarrierVanishFX").particleSystem;

		// Double jump
		this.doubleJumpFX = takoTransform.Find("DoubleJumpFX").particleSystem;

		// Flappy Tako
		this.flappyObject = takoTransform.Find("FlappyYak").gameObject;
		this.flappyAnimation = flappyObject.GetComponent<Animation>();

		// Plus
		plus10Object = (GameObject)Instantiate(
			Resources.Load("Prefabs/Plus10"));
		// Both popups are created inactive and shown only by CShowPlusObject.
		plus10Object.SetActive(false);
		plus50Object = (GameObject)Instantiate(
			Resources.Load("Prefabs/Plus50"));
		plus50Object.SetActive(false);
		// Starting spot reused by ShowPlusObject for every popup except arrow hits, which pass
		// their own viewport point.
		defaultPlusPos = plus10Object.transform.position;

		this.pogoObject = takoTransform.Find("Pogo").gameObject;

		this.wingObject = takoTransform.Find("Wing").gameObject;

		this.candySplashFX = takoTransform.Find("CandySplashFX").particleSystem;

		//##### Set default runner ######
		this.runnerTransform = takoTransform;
		// The runner starts as the tako itself; other modes reassign all three runner references
		// together.
		this.runnerController = this.takoController;
		this.runnerAnimation = this.takoAnimation;
		this.runnerTransform.position = START_POS;
		this.runnerTransform.eulerAngles = DEFAULT_EULER;

		jumpSFX = SoundManager.LoadSFX("Jump");
		takoJumpSFX = SoundManager.LoadSFX("Tako Jump");
		crashSFX = SoundManager.LoadSFX("Crash");
		fallSFX = SoundManager.LoadSFX("Tako Fall");
		changeLaneSFX = SoundManager.LoadSFX("Tako Swipe");
		slideSFX = SoundManager.LoadSFX("Tako Slide");
		castSFX = SoundManager.LoadSFX("Cast");
		unableCastSFX = SoundManager.LoadSFX("Unable Cast");
		takeItemSFX = SoundManager.LoadSFX("Take Item");
		yakRideSFX = SoundManager.LoadSFX("Yak Ride");
		yakJumpSFX = SoundManager.LoadSFX("Yak Jump");
		// Flappy Tako
		flapSFX = SoundManager.LoadSFX("Flap");
		fallMiniGameSFX = SoundManager.LoadSFX("Fall Mini Game");

		// Face textures are stored at the FACE_* indices.
		this.takoFaceTex = new Texture[6];
		this.takoFaceTex[FACE_NORMAL] = (Texture)Resources.Load(
			"Textures/FaceTakoNormal");
		this.takoFaceTex[FACE_SLEEP] = (Texture)Resources.Load(
			"Textures/TakoFaceSleep");
		this.takoFaceTex[FACE_SHOCK] = (Texture)Resources.Load(
			"Textures/TakoFaceShock");
		this.takoFaceTex[FACE_PANIC] = (Texture)Resources.Load(
			"Textures/TakoFacePanic");
		this.takoFaceTex[FACE_HURT] = (Texture)Resources.Load(
			"Textures/TakoFaceHurt");
		this.takoFaceTex[FACE_BURN] = (Texture)Resources.Load(
			"Textures/TakoFaceBurn");

		// Super Tako
		GameObject superTakoObject = (GameObject)Instantiate(
			Resources.Load("Prefabs/SuperTako"));
		// The super tako stays inactive until ChangeToSuperTako activates it; Reset, Revive and
		// the landing paths hide it again.
		superTakoObject.SetActive(false);
		this.superTakoTransform = superTakoObject.GetComponent<Transform>();
		this.superTakoController = superTakoObject.GetComponent<CharacterController>();
		this.superTakoAnimation = superTakoObject.GetComponent<Animation>();

		this.superTakoFaceMat = superTakoTransform.Find("FaceTako").renderer.sharedMaterial;
		this.superTakoDragonParent = this.superTakoTransform.Find("ArmaSTako")
				.Find("Base").
				Find("Body2").Find("Body1")
				.Find("Neck");

		// The super tako has two faces: index 0 reuses the tako's normal face and index 1 is the
		// smile shown during the pose.
		this.superTakoFaceTex = new Texture[2];
		this.superTakoFaceTex[0] = this.takoFaceTex[FACE_NORMAL];
		this.superTakoFaceTex[1] = (Texture)Resources.Load(
			"Textures/TakoFaceSmile");

		this.superFXObject = superTakoTransform.Find("SuperFX").gameObject;
		this.superSFX = superTakoObject.audio;
		this.superFXObject.SetActive(false);

		this.staff = GameEnum.StaffType.LEVEL1;

		// Costume
		InitCostume();

		// Awake runs before Start, so this sound manager is ready for everything except
		// GameManager access.
		this.soundManager = Singleton<SoundManager>.Instance;

		// Mini game
		this.cupid = this.GetComponent<Cupid>();
		// Arrow hits award coins through OnArrowHit; the component stays disabled until the
		// valentine world starts the game.
		this.cupid.HitEvent += OnArrowHit;
		this.cupid.enabled = false;
	}


	/// <summary>
	/// Reparents both popups under the given transform; their positions are later set from
	/// defaultPlusPos or from a viewport point in OnArrowHit.
	/// </summary>
	internal void SetGUITransform (Transform managerTransform) {
		plus10Object.GetComponent<Transform>().parent = managerTransform;
		plus50Object.GetComponent<Transform>().parent = managerTransform;
	}


	/// <summary>
	/// Plays the collect clip only while running on foot and queues Run so the loop resumes; the
	/// pickup sound plays in every case.
	/// </summary>
	public void TakeItem() {
		if(!this.isYakRide &&
			this.runnerAnimation.IsPlaying("Run")) {
			runnerAnimation.Play("Collect Item");
			runnerAnimation.CrossFadeQueued("Run");
		}
		soundManager.PlaySFX(takeItemSFX, 0);
	}


	/// <summary>
	/// Clears lane, jump and mode flags, leaves the cupid game, hides the fly overlay, restores the
	/// music pitches and reopens all input. Position, speed and colliders are left for the caller
	/// to set.
	/// </summary>
	void ResetState() {
		this.changeLane = false;
		this.dx = 0;
		this.dxLast = dx;
		this.isSliding = false;

		this.isJump = false;
		// Starts as grounded, so the next movement step only reacts if the body is actually in the
		// air.
		this.isCollideBelow = true;
		this.doubleJump = false;

		this.flyingTriggered = false;
		this.isFlying = false;
		this.isLanding = false;
		this.isTakoJump = false;
		this.isYakRide = false;
		this.isRidingYak = false;
		this.isFlap = false;
		this.isJJD = false;
		// ExitCupid also restores the staff, GUI, speed, barrier effect and input; when the game
		// is not running, only the Cupid component is told to exit.
		if(this.cupidMiniGame)
			this.ExitCupid();
		else
			this.cupid.Exit();
		// Hides the overlay at once without fading.
		if(this.flyFX != null && this.flyFX.activeSelf)
			this.ShowFlyFX(false, false);

		var sm = Singleton<SoundManager>.Instance;
		if(sm.BGMPitch != 1f)
			sm.BGMPitch = 1f;
		if(sm.BGMMiniGamePitch != 1f)
			sm.BGMMiniGamePitch = 1f;

		// Marks flight as finished so a pending CEnterCupid can continue.
		this.flyFinished = true;

		// Every caller of ResetState leaves with all four inputs open unless it closes them
		// afterwards, as EnterYakRide does through TutorialJump.
		this.EnableInput(true);
	}	


	/// <summary>
	/// Restores a dead run at startPos on the tako body with full mana, the standing collider and a
	/// speed rebuilt from lastVelocity, then restarts mana regeneration and the world listener.
	/// </summary>
	public void Revive(Vector3 startPos) {
		// Remembers a yak ride that ended in death; Reset and ExitYakRide clear this flag.
		if(IsYakRide)
			ResumeLastYakRide = true;
		this.gameOverType = GameEnum.GameOverType.UNKNOWN;
		this.runnerTransform = this.takoTransform;
		this.runnerController = this.takoController;
		this.runnerAnimation = this.takoAnimation;
		this.runnerTransform.position = startPos;
		this.runnerTransform.eulerAngles = DEFAULT_EULER;
		// A speed below normal comes back as the pre-candy speed if that was faster, otherwise as
		// 0.7; on candy ground the pre-candy speed is used as well. Example: lastVelocity.z 0.4
		// with preCandySpeedZ 0.8 revives at 0.8.
		if(this.lastVelocity.z < NORMAL_VELOCITY.z) {
			if(this.preCandySpeedZ > NORMAL_VELOCITY.z)
				this.lastVelocity.z = this.preCandySpeedZ;
			else
				this.lastVelocity.z = NORMAL_VELOCITY.z;
		}
		else if(this.isCandyGround)
			this.lastVelocity.z = this.preCandySpeedZ;

		this.velocity = this.lastVelocity;

		this.mana = this.manaCapacity;
		this.jumpSpeed = JUMP_SPEED_NORMAL;
		this.restoringSpeed = false;
		// The Run clip follows the speed ratio; for example 0.8 / 0.7 × 1.5 gives about 1.71.
		this.takoAnimation["Run"].speed = ANIM_RUN_SPEED *
			(this.velocity.z / NORMAL_VELOCITY.z);

		this.takoController.center = DEFAULT_CENTER;
		this.takoController.radius = DEFAULT_RADIUS;
		this.takoController.height = DEFAULT_HEIGHT;
		this.takoController.stepOffset = DEFAULT_STEPOFFSET;

		this.plus10Object.SetActive(false);
		this.plus50Object.SetActive(false);
		this.flappyObject.SetActive(false);
		this.pogoObject.SetActive(false);

		this.crash = false;
		this.isStop = false;
		this.isCasting = false;
		this.isChangeSuit = false;
		this.changeLane = false;
		this.SetRenderer(takoRenderer, true);
		this.staffs[(int)staff].SetActive(true);
		this.superTakoTransform.gameObject.SetActive(false);

		this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_NORMAL];
		ResetState();

		// RegenMana loops only while isStop is false, and the death set it, so a new loop is
		// started here after ResetState.
		StartCoroutine(this.RegenMana());

		// Restarts the candy watcher after stopping any running copy, so only one instance runs.
		// Starting it by name is what lets StopCoroutine by name find it.
		if(this.isCandyGround) {
			StopCoroutine("CCheckCandy");
			StartCoroutine("CCheckCandy");
		}

		// Removing the handler before adding it keeps a single subscription even if it was still
		// attached.
		MapManager.OnWorldChanged -= this.OnWorldChanged;
		MapManager.OnWorldChanged += this.OnWorldChanged;
	}


	/// <summary>
	/// Prepares a fresh run: the tako at START_POS with the standing collider, normal speed,
	/// default mana, no collectables or power-ups, and the staff and costume stored in
	/// PersonalManager.
	/// </summary>
	public void Reset() {
		this.takoAnimation["Run"].speed = ANIM_RUN_SPEED;
		this.allowChangeLane = this.allowSlide = this.allowJump = this.allowCast = true;

		if(this.ResumeLastYakRide)
			this.ResumeLastYakRide = false;
		this.gameOverType = GameEnum.GameOverType.UNKNOWN;
		this.runnerTransform = this.takoTransform;
		this.runnerController = this.takoController;
		this.runnerAnimation = this.takoAnimation;
		this.runnerTransform.position = START_POS;
		this.runnerTransform.eulerAngles = DEFAULT_EULER;
		this.takoController.center = DEFAULT_CENTER;
		this.takoController.radius = DEFAULT_RADIUS;
		this.takoController.height = DEFAULT_HEIGHT;
		this.takoController.stepOffset = DEFAULT_STEPOFFSET;

		this.superTakoTransform.gameObject.SetActive(false);
		SetRenderer(takoRenderer, true);
		plus10Object.SetActive(false);
		plus50Object.SetActive(false);
		flappyObject.SetActive(false);
		pogoObject.SetActive(false);

		lastVelocity = NORMAL_VELOCITY;

		velocity = NORMAL_VELOCITY;

		this.jumpSpeed = JUMP_SPEED_NORMAL;
		this.preCandySpeedZ = 0;
		this.restoringSpeed = false;
		this.isCandyGround = false;

		this.crash = false;
		this.isStop = false;
		this.isCasting = false;
		this.isChangeSuit = false;

		chest = false;

		// Assigned through the properties, so the barrier effect and wing are hidden as well.
		this.BarrierCount = 0;
		this.DoubleJumpCount = 0;

		coins = 0;
		diamonds = 0;
		eggs = 0;

		manaCapacity = DEFAULT_MANA_CAPACITY;
		manaRate = DEFAULT_MANA_RATE;
		mana = manaCapacity;

		ResetState();

		this.superTakoTransform.gameObject.SetActive(false);
		this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_NORMAL];

		// NONE takes the default branch, which turns off magnet and coin x2 and updates their GUI.
		SetPowerUp(GameEnum.PowerUp.NONE);

		PersonalManager pm = PersonalManager.Instance;
		// ChangeStaff also sets manaRate for the chosen staff, replacing DEFAULT_MANA_RATE
		// assigned above.
		ChangeStaff(pm.GetStaffType());
		ChangeCostume(pm.GetCostumeType());

		// Reset does not stop an earlier RegenMana loop; a second loop would add mana at twice the
		// rate while both run.
		StartCoroutine(this.RegenMana());

		MapManager.OnWorldChanged -= this.OnWorldChanged;
		MapManager.OnWorldChanged += this.OnWorldChanged;
	}


	/// <summary>
	/// Moves the tako from START_POS into the centre lane, keeping y and z.
	/// </summary>
	public void Play() {
		Vector3 vRunPos = this.takoTransform.position;

		vRunPos.x = 0f;

		this.takoTransform.position = vRunPos;
		
		// Ramps forward speed from its current value to lastVelocity.z over one second.
		AccelerateTo(this.lastVelocity.z, 1f);
	}



	private void Start() {
		this.gameManager = Singleton<GameManager>.Instance;

		// The handlers check pause and enabled state themselves, so subscribing once here is
		// enough.
		TouchManager.OnTap += OnTap;
		TouchManager.OnSwipe += OnSwipe;		
	}
	#endregion
	#region Movement
	/// <summary>
	/// In normal running, dx changes on every accepted swipe. While flying or in the cupid game, a
	/// swipe that would go past an outer lane is ignored; for example, dx -1 rejects another left
	/// swipe.
	/// </summary>
	private void ChangeLane(bool left) {
		if(!this.allowChangeLane)
			return;

		// Each accepted swipe records the previous lane in dxLast, plays the sound and starts
		// AnimateSwipe.
		if(left) {
			if(!this.IsFly && !this.cupidMiniGame || this.dx >= 0) {
				this.dxLast = this.dx;
				this.dx--;
				this.changeLane = true;
				soundManager.PlaySFX(changeLaneSFX, CHANNEL_CHANGE_LANE);
				StartCoroutine(this.AnimateSwipe(true));
			}
		}
		else {
			if(!this.IsFly && !this.cupidMiniGame || this.dx <= 0) {
				this.dxLast = this.dx;
				this.dx++;
				this.changeLane = true;
				soundManager.PlaySFX(changeLaneSFX, CHANNEL_CHANGE_LANE);
				StartCoroutine(this.AnimateSwipe(false));
			}
		}
	}


	/// <summary>
	/// In the cupid game it plays the swipe clip followed by Fly Idle. Otherwise it plays the swipe
	/// only when grounded and free, waits 0.4 seconds, and returns to Run if the runner is still on
	/// foot, moving and not busy.
	/// </summary>
	IEnumerator AnimateSwipe(bool left) {
		if(this.cupidMiniGame) {
			if(left)
				this.takoAnimation.Play("Swipe Left");
			else
				this.takoAnimation.Play("Swipe Right");
			this.takoAnimation.CrossFadeQueued("Fly Idle");
			yield break;
		}

		if(this.isCollideBelow && !this.isSliding && !this.isCasting && !this.crash) {
			if(left) {
				this.takoAnimation.Play("Swipe Left");
			}
			else {
				this.takoAnimation.Play("Swipe Right");
			}
			yield return new WaitForSeconds(0.4f);
		}
		// A stopped runner or one in the cupid game keeps its current clip.
		if(this.cupidMiniGame || velocity.z == 0)
			yield break;
		if(!this.isStop && this.enabled && this.isCollideBelow && !this.isYakRide &&
			!this.isSliding && !this.isCasting && !this.crash)
			this.takoAnimation.Play("Run");
	}
	#endregion

	#region Update
	/// <summary>
	/// Only tako jump uses per-frame input. A device tilt beyond ±0.2 turns the runner to face 180
	/// or 0 degrees and sets z speed to the tilt times TAKOJUMP_SPD; smaller tilts stop it.
	/// Example: a tilt of -0.5 faces 180 and moves -0.5 per physics step.
	/// </summary>
	private void Update() {
		if(this.isStop)
			return;

		if(this.isTakoJump) {
			float aX = Input.acceleration.x;

			if(Mathf.Abs(aX) > 0.2f) {
				if(aX < 0) {
					Vector3 euler = this.runnerTransform.eulerAngles;
					euler.y = 180f;
					this.runnerTransform.eulerAngles = euler;
				}
				else if(aX > 0) {
					Vector3 euler = this.runnerTransform.eulerAngles;
					euler.y = 0f;
					this.runnerTransform.eulerAngles = euler;
				}
				this.velocity.z = aX * TAKOJUMP_SPD;
			}
			else
				this.velocity.z = 0;
		}
	}

	/// <summary>
	/// Exactly one movement routine runs per physics step. Flying, yak riding and the cupid game
	/// all use the normal routine, with flags changing its behaviour.
	/// </summary>
	private void FixedUpdate() {
		if(isTakoJump)
			UpdateMovementTakoJump();
		else if(this.isFlap)
			this.UpdateMovementFlap();
		else
			UpdateMovementNormal();
	}

	/// <summary>
	/// Moves the runner by velocity with lateral motion only during a lane change, tracks
	/// grounding, applies gravity, snaps lanes and checks for death by falling.
	/// </summary>
	private void UpdateMovementNormal() {
		if(this.gameManager.IsPaused())
			return;
		
		// Negative z is the crash knockback. It rises by 0.2 per step, so -0.6 reaches zero after
		// about three steps, and StopMovement then ends the run.
		if(this.velocity.z < 0) {
			this.velocity.z += 0.2f;
			if(this.velocity.z >= 0)
				StartCoroutine(this.StopMovement());
		}

		// Position read before the move is used for the lane side and the fall cut-off.
		Vector3 pos = this.runnerTransform.position;

		// Lateral
		float fX = pos.x;
		Vector3 move = this.velocity;
		// Lateral motion happens only while moving forward and changing lane. When heading for the
		// centre, the side of x decides the sign; otherwise the sign of dx decides it.
		if(this.velocity.z > 0 && this.changeLane) {
			if(dx == 0) {
				if(fX > 0)
					move.x = -move.x;
			}
			else if(dx < 0)
				move.x = -move.x;
		}
		else
			move.x = 0;

		// Game Over
		if(pos.y < -100)
			return;		

		// A body far below the track is no longer moved.
		this.runnerController.Move(move);
		// During knockback, the z step is applied to the transform as well as through Move.
		if(this.velocity.z < 0)
			runnerTransform.position = new Vector3(
				runnerTransform.position.x,
				runnerTransform.position.y, 
				runnerTransform.position.z + velocity.z);

		// While riding, the yak is the runner and the tako is moved separately. Mounted, it is set
		// to the yak's position plus the riding offset; thrown off, it keeps falling with no
		// forward motion.
		if(isYakRide) {
			if(isRidingYak) {
				move.y = 0.0f;
				this.takoController.Move(move);
				pos = this.runnerTransform.position;
				pos.y += YAKRIDE_OFFSETY;
				pos.z += YAKRIDE_OFFSETZ;
				this.takoTransform.position = pos;
			}
			else {
				move.z = 0.0f;
				this.takoController.Move(move);
			}
		}

		// Grounding is read after the move, so it reflects this step's contact.
		bool isCollideBelow = this.runnerController.isGrounded;

		// Ignored during the suit change so the transformation is not read as a landing.
		if(this.isCollideBelow != isCollideBelow && !this.isChangeSuit) {
			this.isCollideBelow = isCollideBelow;

			if(this.isCollideBelow) {
				// Touching down at the end of a landing starts the switch back from the super
				// tako.
				if(this.isLanding) {										
					this.isLanding = false;
					StartCoroutine(this.CChangeToTako());
				}
				else if(this.isJump) {
					this.isJump = false;
					if(this.doubleJump)
						this.doubleJump = false;
				}

				// Outside the cupid game, touchdown resets the fall speed to the small grounding
				// push.
				if(!this.cupidMiniGame)
					this.velocity.y = -0.1f;

				// On the yak, touchdown restarts its dust; on foot, Run resumes only if no cast is
				// playing.
				if(!this.isStop) {
					if(this.isYakRide) {						
						this.runParticleFX.Play();
					}
					else if(!this.takoAnimation.IsPlaying("Run") &&
						!this.isCasting) {
						// Run resumes only at normal speed or above and while moving forward, so a
						// slowed or stopped runner keeps its current clip.
						if(move.z >= NORMAL_VELOCITY.z && !this.cupidMiniGame && this.velocity.z > 0)
							this.takoAnimation.Play("Run");
					}
				}
			}
		}
		// Gravity adds -0.1 per airborne step. Flying and the cupid game turn it off, except that
		// flying after a stop still falls.
		if(!this.isCollideBelow && !this.isChangeSuit) {
			if(!this.IsFly || this.isStop) {
				if(!this.cupidMiniGame)
					this.velocity.y += -0.1f;
			}
		}

		// Lane snap: the runner stops at -4 or 4 when it arrives at an outer lane, or at 0 when it
		// crosses the centre from the side it came from. Example: dxLast 1, dx 0, x moving from
		// 0.3 to -0.3 snaps to 0.
		if(this.changeLane) {
			Vector3 pos2 = this.runnerTransform.position;

			// The dxLast == dx case lets a lane change that was reverted by a side hit still stop
			// at the outer edge.
			if((this.dxLast >= 0 || this.dxLast == this.dx) && pos2.x < -LIMIT_X) {
				pos2.x = -LIMIT_X;
				this.changeLane = false;					
				this.runnerTransform.position = pos2;
			}
			else if((this.dxLast <= 0 || this.dxLast == this.dx) && pos2.x > LIMIT_X) {
				pos2.x = LIMIT_X;
				this.changeLane = false;					
				this.runnerTransform.position = pos2;
			}
			else if(this.dx == 0) {
				// When dxLast is 0 as well, there is no side to cross from, so x within EPSILON of
				// 0 is enough.
				if((this.dxLast < 0 && pos2.x >= 0) ||			
					(this.dxLast > 0 && pos2.x <= 0) ||
					(this.dxLast == 0 && GameUtils.IsApproximately(pos2.x, 0, EPSILON))) {
					pos2.x = 0;
					this.changeLane = false;					
					this.runnerTransform.position = pos2;
				}
			}
		}

		// Death by fall
		if(takoTransform.position.y < LIMIT_Y &&
			this.GetGameOverType() == GameEnum.GameOverType.UNKNOWN) {
			// The UNKNOWN check lets this run once, so the sound and stop sequence do not repeat
			// while the body keeps falling; a crash already stopping the run only changes the
			// type.
			SetGameOverType(GameEnum.GameOverType.FALL_DOWN);
			soundManager.PlaySFX(fallSFX, CHANNEL_JUMP);		
			if(!this.isStop && !this.crash) {
				this.UpdateLastVelocity();
				StartCoroutine(this.StopMovement());
			}
		}
	}

	/// <summary>
	/// Pogo physics for tako jump: lateral velocity is dropped, gravity applies while airborne, z
	/// is clamped to the window around the camera, and dropping below takoJump_startY ends the mini
	/// game.
	/// </summary>
	private void UpdateMovementTakoJump() {
		Vector3 move = velocity;
		move.x = 0;
		this.runnerController.Move(move);
		// Landing clears the jump flags, which lets TakoJumpCoroutine start the next bounce.
		bool isCollideBelow = this.runnerController.isGrounded;
		if(this.isCollideBelow != isCollideBelow) {
			this.isCollideBelow = isCollideBelow;
			if(this.isCollideBelow) {
				if(this.isJump) {
					this.isJump = false;
					if(this.doubleJump)
						this.doubleJump = false;
				}
				this.velocity.y = -0.1f;
			}
		}
		// Gravity is applied every airborne step here, without the flying exemption of the normal
		// routine.
		if(!this.isCollideBelow) {
			this.velocity.y += -0.1f;
			// The downward clip restarts every airborne step once falling.
			if(this.velocity.y < 0 && !this.isLanding && !this.isSliding) {
				if(this.isTakoJump)
					this.takoAnimation.Play("Tako Jump Down");
				else
					this.runnerAnimation.Play("Jump Down");
			}
		}
		// The clamp keeps the runner within 8 units of the camera's z taken at entry.
		Vector3 pos = this.runnerTransform.position;
		if(pos.z < this.takoJump_startZ)
			pos.z = this.takoJump_startZ;
		else if(pos.z > this.takoJump_endZ)
			pos.z = this.takoJump_endZ;
		this.runnerTransform.position = pos;
		// Death by fall
		if(pos.y < this.takoJump_startY) {
			// ExitTakoJump returns the runner to lastPos, so falling ends the mini game rather
			// than the run.
			soundManager.PlaySFX(fallMiniGameSFX, CHANNEL_JUMP);
			this.ExitTakoJump();
		}
	}

	/// <summary>
	/// Yak riding sets GameState YAK_RIDE, so the mode check also blocks sliding on the yak.
	/// </summary>
	private void Slide() {
		if(!this.allowSlide)
			return;

		if(gameManager.GetMode() == GameEnum.GameState.NORMAL && !this.isJump &&
			!this.IsFly && !this.isSliding && this.isCollideBelow && !this.isCasting) {
			StartCoroutine(this.AnimateSlide());
		}
	}

	/// <summary>
	/// A grounded runner jumps normally. An airborne one may jump once more by spending a
	/// double-jump charge, except on the yak. A slowed runner with jumpSpeed below 0.45 does not
	/// jump.
	/// </summary>
	private void Jump() {	
		if(!this.allowJump)
			return;

		bool doubleJump = false;

		// When already airborne, UseDoubleJump spends a charge only if the extra jump has not been
		// used yet.
		bool canJump = !this.isJump && this.isCollideBelow;
		if(!canJump && !this.isYakRide) {
			doubleJump = !this.doubleJump && this.UseDoubleJump();
			canJump = doubleJump;
		}

		if(canJump) {			
			// The yak jump ignores jumpSpeed, so slowing does not weaken it.
			if(this.isYakRide)
				this.velocity.y = JUMP_SPEED_YAK + 0.1f;
			else {				
				if(this.jumpSpeed < JUMP_SPEED_NORMAL / 2f)
					return;
				this.velocity.y = this.jumpSpeed;
			}
			
			// A double jump stops the running jump clip coroutine by name so only one copy drives
			// the clips.
			if(doubleJump) {
				this.doubleJump = true;
				StopCoroutine("AnimateJump");
				this.doubleJumpFX.Play();
			}

			this.isJump = true;
			// Started by name so the next double jump's StopCoroutine by name can find it.
			StartCoroutine("AnimateJump");
			if(this.isYakRide) {
				runParticleFX.Stop();
				soundManager.PlaySFX(yakJumpSFX, CHANNEL_JUMP);
			}
			else
				soundManager.PlaySFX(jumpSFX, CHANNEL_JUMP);
		}
	}

	/// <summary>
	/// Pogo bounce started by TakoJumpCoroutine whenever the previous bounce has landed.
	/// </summary>
	private void JumpSpring() {
		this.velocity.y = JUMP_SPEED_TAKOJUMP + 0.1f;		
		this.isJump = true;
		runnerAnimation.Play("Tako Jump Up");
		soundManager.PlaySFX(takoJumpSFX, CHANNEL_JUMP);
	}

	public bool IsStop() {
		return this.isStop;
	}
		
	public bool IsFly {
		get {
			return this.isFlying || this.isLanding;
		}
	}

	/// <summary>
	/// Entry point from a phone trigger. Triggers during a transformation or flight are ignored,
	/// and the mission counter advances once per accepted trigger.
	/// </summary>
	public void Fly(Transform phoneTransform) {
		if(this.flyingTriggered || this.IsFly)
			return;
		this.flyingTriggered = true;
		StartCoroutine(FlyCoroutine(phoneTransform));
		GameManager.OnMissionUpdate(GameEnum.ChallengeType.SUPER_TAKO, 1);
	}


	/// <summary>
	/// Clear followed by Stop makes the shield vanish at once rather than letting its particles run
	/// out.
	/// </summary>
	void ShowBarrierFX(bool show) {
		if(show) {
			if(!this.barrierFX.isPlaying)
				this.barrierFX.Play();
		}
		else {
			if(this.barrierFX.isPlaying) {
				this.barrierFX.Clear();
				this.barrierFX.Stop();
			}
		}
	}


	/// <summary>
	/// Sets the wing directly, without ShowWing's check on remaining charges.
	/// </summary>
	void ShowDoubleJumpWing(bool show) {
		this.wingObject.SetActive(show);
	}
	#endregion
	#region Tako Jump
	/// <summary>
	/// If the runner is still landing from flight, it first switches back to the tako body and
	/// normal state. It then saves position and speed for the return and starts the faded
	/// transition.
	/// </summary>
	public void EnterTakoJump(GameEnum.GameWorld world = GameEnum.GameWorld.Normal) {
		if(this.isStop)
			return;

		// The same landing clean-up appears in EnterYakRide, EnterFlap, EnterJJD and Crash;
		// CChangeToTako does it when the landing ends normally.
		if(this.isLanding) {				// from flying tako landing
			isLanding = false;
			this.takoTransform.position = this.runnerTransform.position;
			this.runnerTransform = this.takoTransform;
			this.runnerController = this.takoController;
			this.runnerAnimation = this.takoAnimation;
			this.superTakoTransform.gameObject.SetActive(false);
			this.SetRenderer(this.takoRenderer, true);
			this.staffs[(int)staff].SetActive(true);
			this.EnableInput(true);
			this.gameManager.SetState(GameEnum.GameState.NORMAL);
		}
		// ExitTakoJump returns the runner to this point.
		lastPos = this.runnerTransform.position;
		this.UpdateLastVelocity();
		StartCoroutine(this.PreTakoJump(world));
		GameManager.OnMissionUpdate(GameEnum.ChallengeType.TAKO_JUMP, 1);
		// The shield is hidden during the mini game; ExitTakoJump shows it again if charges
		// remain.
		this.ShowBarrierFX(false);
	}


	/// <summary>
	/// Fades to white over one second, swaps to the tako jump map, colliders and pogo while hidden,
	/// then fades back over two seconds and starts the timer after the first second.
	/// </summary>
	IEnumerator PreTakoJump(GameEnum.GameWorld world) {
		this.isPreTakoJump = true;
		// Disabling the component stops Update and FixedUpdate, so the runner does not move during
		// the fade.
		this.enabled = false;
		this.takoAnimation.Stop();

		// DELAY_TAKO_JUMP is 2, so each half is 1 second.
		float halfDelay = DELAY_TAKO_JUMP / 2f;
		var fm = Singleton<FadeManager>.Instance;
		fm.StartFade(true, Color.white, halfDelay);
		yield return new WaitForSeconds(halfDelay + 0.1f);

		// Init takojump position
		this.takoJump_startY = -3.0f;
		// The fail line starts at y -3, and the z window spans the camera's z ± 8; the runner is
		// placed at x -30, y 0.1.
		float takoJump_posZ = Camera.main.transform.position.z;
		this.takoJump_startZ = takoJump_posZ - 8f;
		this.takoJump_endZ = takoJump_posZ + 8f;
		this.runnerTransform.position = new Vector3(-30f, 0.1f, takoJump_posZ);

		this.doubleJump = this.isJump = this.isSliding =
			this.isFlying = this.isLanding = this.isPreTakoJump = false;
		this.isTakoJump = true;

		// Burn sounds are muted for the mini game and turned back on by ExitTakoJump.
		BurnableBehaviour.SetEnableSFX(false);

		var mapManager = Singleton<MapManager>.Instance;
		mapManager.ShowScenery(false);
		mapManager.LoadTakoJumpMap(world);

		var gm = Singleton<GameManager>.Instance;
		gm.SetState(GameEnum.GameState.TAKO_JUMP);

		this.staffs[(int)staff].SetActive(false);
		pogoObject.SetActive(true);
		this.takoController.center = TAKO_JUMP_CENTER;
		this.takoController.radius = TAKO_JUMP_RADIUS;
		this.takoController.height = TAKO_JUMP_HEIGHT;

		// Swipes are also ignored through isTakoJump; tilt is the only control.
		EnableInput(false);

		yield return new WaitForSeconds(0.2f);

		// The fade back runs for two seconds, but control resumes after one, while the screen is
		// still fading.
		fm.StartFade(false, Color.white, DELAY_TAKO_JUMP);
		yield return new WaitForSeconds(halfDelay);

		// Re-enabling the component restarts movement before the countdown coroutine begins.
		this.enabled = true;
		StartCoroutine(this.TakoJumpCoroutine());
	}


	/// <summary>
	/// Counts down 31 seconds of frame time and bounces whenever the runner is not mid-jump.
	/// Falling out earlier ends the loop through isTakoJump; running out of time exits here.
	/// </summary>
	IEnumerator TakoJumpCoroutine() {		
		this.takoJumpTimer = TAKOJUMP_TIME;
		// The timer is decreased before the bounce check, so GetTakoJumpTimer reads it as it
		// falls.
		while(this.isTakoJump && this.takoJumpTimer > 0) {
			this.takoJumpTimer -= Time.deltaTime;			

			if(!this.isJump)
				this.JumpSpring();
			yield return null;
		}
		// Exits only if the mode is still active, since ExitTakoJump may already have run after a
		// fall.
		if(this.isTakoJump)
			this.ExitTakoJump();
	}


	/// <summary>
	/// Runs at most once per entry because of the isTakoJump check. It restores the saved position,
	/// normal state, scenery and standing collider, and ExitTakoJumpCoroutine holds the runner
	/// still for a second before restoring speed and input.
	/// </summary>
	public void ExitTakoJump() {
		if(!this.isTakoJump)
			return;

		this.isTakoJump = false;
		// Rotation is reset because tilt steering may have turned the runner to 180 degrees.
		this.runnerTransform.position = this.lastPos;		
		this.runnerTransform.rotation = Quaternion.identity;
		this.velocity = Vector3.zero;

		Singleton<FadeManager>.Instance.StartFade(false, Color.white, 1f);

		var gm = Singleton<GameManager>.Instance;
		gm.SetState(GameEnum.GameState.NORMAL);

		var mapManager = Singleton<MapManager>.Instance;
		mapManager.ShowScenery(true);
		mapManager.RecycleTakoJumpMap();

		BurnableBehaviour.SetEnableSFX(true);

		this.staffs[(int)staff].SetActive(true);
		this.pogoObject.SetActive(false);
		
		this.takoController.center = DEFAULT_CENTER;
		this.takoController.radius = DEFAULT_RADIUS;
		this.takoController.height = DEFAULT_HEIGHT;

		// Velocity stays zero until the coroutine restores lastVelocity.
		StartCoroutine(this.ExitTakoJumpCoroutine());

		if(this.BarrierCount > 0)
			this.ShowBarrierFX(true);
	}


	/// <summary>
	/// Holds the runner still and silent for one second with the component disabled, then restores
	/// the saved speed, the Run clip and all input.
	/// </summary>
	IEnumerator ExitTakoJumpCoroutine() {
		this.enabled = false;		
		this.takoAnimation.Stop();
		yield return new WaitForSeconds(1f);
		
		this.enabled = true;
		this.velocity = this.lastVelocity;
		this.takoAnimation.Play("Run");
		this.EnableInput(true);
	}


	/// <summary>
	/// Raises or lowers the tako jump fail line; for example, dy 2 moves it from -3 to -1.
	/// </summary>
	public void TakoJumpAddY(float dy) {
		this.takoJump_startY = this.takoJump_startY + dy;
	}
	#endregion
	#region Run
	/// <summary>
	/// Common end of a run: removes the world listener, closes input, zeroes lateral motion and
	/// usually forward motion, and after one second sets GAME_OVER.
	/// </summary>
	IEnumerator StopMovement() {
		MapManager.OnWorldChanged -= this.OnWorldChanged;

		EnableInput(false);
		this.velocity.x = 0;
		this.velocity.y = NORMAL_VELOCITY.y;
		// On the yak, after the tako is thrown off and without a crash, z is kept so the yak runs
		// on.
		if(!this.isYakRide || this.crash || this.isRidingYak)
			this.velocity.z = 0;
		this.changeLane = false;
		this.isStop = true;

		// On the yak the tako is tipped 90 degrees onto its side.
		if(this.isYakRide) {
			if(this.crash)
				this.runnerAnimation.Play("Crash");
			Vector3 eulers = this.takoTransform.rotation.eulerAngles;
			eulers.z = -90.0f;
			this.takoTransform.eulerAngles = eulers;
		}

		if(this.crash)
			this.takoAnimation.Play("Fall Back");

		// The one-second wait gives the fall clips time to play before the game over state.
		yield return new WaitForSeconds(1f);
		this.gameManager.SetState(GameEnum.GameState.GAME_OVER);
	}

	/// <summary>
	/// Snapshots forward speed into lastVelocity. An unfinished candy recovery is completed first
	/// by jumping straight to preCandySpeedZ, so the saved speed is the recovered one.
	/// </summary>
	void UpdateLastVelocity() {
		// Clearing restoringSpeed also stops the CRestoreSpeed loop on its next frame.
		if(this.restoringSpeed) {
			this.velocity.z = this.preCandySpeedZ;
			this.takoAnimation["Run"].speed = ANIM_RUN_SPEED *
				(this.velocity.z / NORMAL_VELOCITY.z);
			this.restoringSpeed = false;
		}
		// Only z is saved; the x and y parts of lastVelocity keep earlier values.
		this.lastVelocity.z = this.velocity.z;
	}

	/// <summary>
	/// Head-on crash. It closes input and the world listener, drops out of flight back to the tako
	/// body, and sets a negative z that UpdateMovementNormal decays by 0.2 per step until
	/// StopMovement runs.
	/// </summary>
	public void Crash() {			
		UpdateLastVelocity();

		this.EnableInput(false);

		MapManager.OnWorldChanged -= this.OnWorldChanged;

		this.crash = true;
		this.isStop = true;

		// A crash while flying or landing puts the tako at the super tako's position and restores
		// its body and staff.
		if(this.IsFly) {			
			this.isFlying = false;
			this.isLanding = false;
			this.takoTransform.position = this.runnerTransform.position;
			this.runnerTransform = this.takoTransform;
			this.runnerController = this.takoController;
			this.runnerAnimation = this.takoAnimation;
			this.superTakoTransform.gameObject.SetActive(false);
			this.SetRenderer(this.takoRenderer, true);
			this.staffs[(int)staff].SetActive(true);
		} 

		// On the yak, the crash clears the yak's dust and sets the wall crash type itself; on
		// foot, the caller has already chosen the type.
		if(isYakRide) {
			SetGameOverType(GameEnum.GameOverType.WALL_CRASH);
			runParticleFX.Clear();
			runParticleFX.Stop();
			// -1.0 gives about five steps of knockback on the yak.
			velocity.z = -1.0f;
		}
		else {
			// -0.6 gives about three steps of knockback on foot.
			velocity.z = -0.6f;
		}

		soundManager.PlaySFX(crashSFX, CHANNEL_JUMP);
	}
	#endregion

	#region Item

	/// <summary>
	/// Coin x2 doubles n with a left shift, so 10 becomes 20, and the doubled count feeds coins,
	/// mana and the mission.
	/// </summary>
	internal bool AddCoin(int n) {
		if(this.UseCoinX2)
			n <<= 1;

		this.coins += n;
		// Mana gain is capped by AddMana; for example, 20 coins at 0.1 give 2 mana.
		AddMana(n * coinManaRate);
		GameManager.OnMissionUpdate(GameEnum.ChallengeType.COLLECT_COIN, n);
		// Returns true in every case.
		return true;
	}

	public int GetCoin() {
		return this.coins;
	}
	
	/// <summary>
	/// Counts the diamond for this run and in the persistent totals.
	/// </summary>
	internal void AddDiamond() {
		this.diamonds++;
		PersonalManager.Instance.AddDiamond();
	}
	
	public int GetDiamond() {
		return this.diamonds;
	}

	internal void AddEgg() {
		this.eggs++;
		PersonalManager.Instance.AddDragonEgg();
	}

	public int GetEgg() {
		return this.eggs;
	}

	#endregion

	#region Collision
	/// <summary>
	/// Contact handler for the runner's controller. Ground contacts matter only after a world
	/// change; other contacts are classified by the angle between the hit normal and forward.
	/// </summary>
	private void OnControllerColliderHit(ControllerColliderHit c) {
		if(this.isStop || !this.enabled)
			return;

		// In flappy mode, any contact while flapping ends the glide.
		if(this.isFlap) {
			if(this.flapping)
				this.StopFlapMode();
		}
		else {
			// Flying and tako jump ignore contacts entirely.
			if(this.isTakoJump || this.isFlying)			// avoid colliding with isTakoJump items speed water_fire_etc
				return;
			
			// A contact point below the runner's origin is treated as ground.
			if(c.point.y < runnerTransform.position.y) {
				// The first Ground contact that belongs to newWorld completes the world change, so
				// ground left from the previous world is not counted.
				if(checkGround) {
					var go = c.gameObject;
					if(go.CompareTag("Ground") && go.GetComponent<WorldObject>().world == newWorld) {
						checkGround = false;
						bool wasCandyGround = isCandyGround;
						// Entering candy saves the current speed and starts the watcher. Leaving
						// candy keeps the saved speed so CCheckCandy can finish restoring it, and
						// a switch between two other worlds clears it.
						this.isCandyGround = (newWorld == GameEnum.GameWorld.Candy);
						if(isCandyGround) {
							this.preCandySpeedZ = velocity.z;
							StartCoroutine("CCheckCandy");
						}
						else if(!wasCandyGround)
							this.preCandySpeedZ = 0;	// because we start running on the normal world
						
						// GameManager is told only once the runner actually stands on the new
						// world's ground.
						this.gameManager.OnRunnerWorldChanged(newWorld);

						// Entering valentine starts the cupid game; leaving it ends the game and
						// resumes running.
						if(this.newWorld == GameEnum.GameWorld.Valentine)
							EnterCupid();
						else if(this.cupidMiniGame) {
							this.ExitCupid();
							this.runnerAnimation.Play("Run");
						}
					}	
				}
				return;
			}
			// In the cupid game, bumping a heart hides it, shows its particles and pushes the
			// runner one velocity step forward; all other contacts are ignored.
			if(this.cupidMiniGame) {
				var go = c.gameObject;
				if(go.CompareTag("CupidHeart")) {
					go.SetActive(false);
					OnHeartHit(go.transform);
					var pos = runnerTransform.position;
					pos.z += this.velocity.z;
					runnerTransform.position = pos;
					soundManager.PlaySFX(crashSFX, CHANNEL_JUMP);
				}
				return;
			}
			// The mounted tako touching the object tagged Player is ignored.
			if(this.isRidingYak && c.gameObject.CompareTag("Player"))
				return;

			Collider other = c.collider;
			// Vector3.Angle returns at most 180, so any normal more than 135 degrees from forward
			// counts as a frontal hit.
			float angle = Vector3.Angle(c.normal, Vector3.forward);
			if(angle > 135f && angle < 200f) {
				// On the yak, a frontal hit that the barrier does not absorb throws the tako off,
				// and the yak carries on alone.
				if(this.isYakRide) {
					if(this.UseBarrier(other.gameObject))
						return;
					this.UpdateLastVelocity();

					Singleton<CameraController>.Instance.ChangeView(GameEnum.GameState.GAME_OVER);

					// Clearing isRidingYak stops UpdateMovementNormal from moving the tako with
					// the yak.
					this.isRidingYak = false;
					SetGameOverType(GameEnum.GameOverType.WALL_CRASH);
					StartCoroutine(this.YakRideTakoFall(takoController, takoAnimation));
				}
				else if(!other.CompareTag("Yak")) {		// Normal
					if(this.UseBarrier(other.gameObject))
						return;
					this.UpdateLastVelocity();
					
					// The camera switches to the game over view before the fall sequence starts.
					Singleton<CameraController>.Instance.ChangeView(GameEnum.GameState.GAME_OVER);

					if(other.CompareTag("Root"))
						StartCoroutine(this.FallFront());
					else {
						// Roots and bushes that are not burning trip the tako forward, the bush
						// with a higher hop, and the fall coroutine sets FALL_FRONT. A burning
						// bush goes on to Crash with the burnt type.
						if(other.CompareTag("Bush")) {
							var bush = other.GetComponent<BurnableBehaviour>();
							bool burnable = bush != null;
							// The burnable component decides between burnt and tree crash types; a
							// bush without one counts as a tree crash.
							this.SetGameOverTreeCrash(bush);
							if(!burnable || !bush.IsBurnStarted) {
								StartCoroutine(this.FallFront2());
								return;
							}
						}
						else if(other.CompareTag("YakRun"))
							SetGameOverType(GameEnum.GameOverType.YAK_CRASH);
						else if(other.CompareTag("Tree") || (other.CompareTag("Branch"))) {
							var bb = other.GetComponent<BurnableBehaviour>();
							this.SetGameOverTreeCrash(bb);
						}
						else
							SetGameOverType(GameEnum.GameOverType.WALL_CRASH);

						// All remaining frontal hits end in the knockback crash.
						this.Crash();
					}
				}
			}
			else if(changeLane && angle > 90.1f && angle <= 91.0f) {
				// A near-perpendicular side hit, between 90.1 and 91 degrees, during a lane change
				// sends dx back to the previous lane while keeping changeLane set, so the runner
				// bounces back.
				this.dx = dxLast;
				this.changeLane = true;
			}
		}
	}
	#endregion


	#region YakRide

	/// <summary>
	/// Mounts the yak: the tako goes above and behind the trigger, the MapManager yak becomes the
	/// runner at the trigger position, and speed is raised to at least normal before the state and
	/// map switch.
	/// </summary>
	public void EnterYakRide(Transform triggerTransform) {
		if(isStop)
			return;

		// Same landing clean-up as EnterTakoJump, without changing game state here.
		if(this.isLanding) {				// from flying tako landing
			this.isLanding = false;
			this.takoTransform.position = this.runnerTransform.position;
			this.runnerTransform = this.takoTransform;
			this.runnerController = this.takoController;
			this.runnerAnimation = this.takoAnimation;
			this.superTakoTransform.gameObject.SetActive(false);
			this.SetRenderer(this.takoRenderer, true);
			this.staffs[(int)staff].SetActive(true);
		}

		// Stops the clips of the body being left.
		runnerAnimation.Stop();

		// lastPos is saved, but ExitYakRide does not return to it.
		Vector3 pos = runnerTransform.position;
		this.lastPos = pos;
		pos.x = 0;
		pos.y = triggerTransform.position.y + YAKRIDE_OFFSETY;
		pos.z = triggerTransform.position.z + YAKRIDE_OFFSETZ;
		runnerTransform.position = pos;

		// The yak is shared through MapManager and placed at the trigger before becoming the
		// runner.
		Transform t = Singleton<MapManager>.Instance.GetTransformYak();
		t.position = triggerTransform.position;
		this.runnerTransform = t;
		this.runnerController = t.GetComponent<CharacterController>();
		this.runnerAnimation = t.GetComponent<Animation>();

		// Takes the yak's dust effect for touchdown and jumps.
		this.runParticleFX = runnerTransform.GetComponentInChildren<ParticleSystem>();

		// Raises a slowed runner to normal or pre-candy speed before the yak's clip speed is
		// copied.
		ResetSpeed();
		// The yak's Run clip speed matches the tako's.
		this.runnerAnimation["Run"].speed = this.takoAnimation["Run"].speed;
		this.runParticleFX.Play();
		ResetState();

		// TutorialJump runs after ResetState, which had reopened all input, so only jumping stays
		// allowed.
		this.TutorialJump();

		// Clears any upward speed from ResetState's jump reset so the ride starts grounded.
		velocity.y = NORMAL_VELOCITY.y;
		this.isYakRide = true;
		this.isRidingYak = true;
		// Only the collider centre changes; radius and height keep the standing values.
		takoController.center = YAKRIDE_CENTER;

		soundManager.PlaySFX(yakRideSFX, CHANNEL_CHANGE_LANE);

		this.runnerAnimation.Play("Run");
		takoAnimation.Play("Yak Ride");
		gameManager.SetState(GameEnum.GameState.YAK_RIDE);
		Singleton<MapManager>.Instance.LoadYakRideMap();

		// Called a second time after the state and map switch, with the same result.
		this.TutorialJump();

		GameManager.OnMissionUpdate(GameEnum.ChallengeType.YAK_RIDE, 1);
		ShowBarrierFX(false);
	}

	/// <summary>
	/// Brings a slowed runner back to the higher of normal speed and the pre-candy speed; faster
	/// runners keep their speed. Example: 0.5 with preCandySpeedZ 0 becomes 0.7 and Run plays at
	/// 1.5.
	/// </summary>
	void ResetSpeed() {
		float normalZ = NORMAL_VELOCITY.z;
		if(this.velocity.z < normalZ) {
			if(preCandySpeedZ > normalZ)
				velocity.z = preCandySpeedZ;
			else
				this.velocity.z = normalZ;
			takoAnimation["Run"].speed = ANIM_RUN_SPEED *
				(this.velocity.z / normalZ);
		}
	}


	/// <summary>
	/// Set by Revive when the death happened during a yak ride; Reset and ExitYakRide clear it.
	/// </summary>
	internal bool ResumeLastYakRide {
		get;
		private set;
	}

	/// <summary>
	/// During a live ride, it hides the yak, makes the tako the runner again, resumes Run and loads
	/// the post-ride map. Input and the shield are restored even when nothing else ran.
	/// </summary>
	internal void ExitYakRide() {
		// ResetState runs first and clears isYakRide, so the flags below are set again to the same
		// values.
		if(!this.isStop && this.isYakRide) {
			this.ResetState();
			this.isYakRide = false;
			this.isRidingYak = false;
			runnerAnimation.Stop();
			// The yak is deactivated, not destroyed, so MapManager can hand it out again.
			this.runnerTransform.gameObject.SetActive(false);
			this.runnerTransform = this.takoTransform;
			this.runnerController = this.takoController;
			this.runnerAnimation = this.takoAnimation;
			this.takoAnimation["Run"].speed = this.runnerAnimation["Run"].speed;
			this.takoAnimation.Play("Run");
			this.takoController.center = DEFAULT_CENTER;
			this.gameManager.SetState(GameEnum.GameState.NORMAL);
			Singleton<MapManager>.Instance.LoadMapPostYakRide();

			if(this.ResumeLastYakRide)
				this.ResumeLastYakRide = false;
		}

		// Input is reopened even after a stop.
		this.EnableInput(true);

		if(this.BarrierCount > 0)
			this.ShowBarrierFX(true);
	}

	/// <summary>
	/// Moves the runner to z 0, keeping x and y; during a yak ride the tako is placed 2.8 above the
	/// yak.
	/// </summary>
	internal void ResetPosition() {
		Vector3 pos = runnerTransform.position;
		pos.z = 0;
		runnerTransform.position = pos;

		// During the ride the tako is set directly from the yak's new position.
		if(this.isYakRide) {
			pos.y = pos.y + DEFAULT_HEIGHT;
			takoTransform.position = pos;
		}
	}
	#endregion

	#region Control
	/// <summary>
	/// Whole seconds left in tako jump, rounded down; 12.7 reads as 12.
	/// </summary>
	internal int GetTakoJumpTimer() {
		return Mathf.FloorToInt(this.takoJumpTimer);
	}

	/// <summary>
	/// Taps are ignored while paused or while the component is disabled during a transition.
	/// </summary>
	void OnTap(Vector2 pos) {
		if(this.gameManager.IsPaused() || !this.enabled)
			return;

		// In flappy mode, taps flap only while the glide is under control.
		if(this.isFlap) {
			if(this.flapping)
				this.Flap();
		}
		else {
			// Example: taps 0.2 s apart at (100,100) and (130,120) are a squared distance of 1300,
			// under 2500, so ChangeSeason runs.
			float now = Time.time;
			if((now - this.lastTapTime < doubleTapTime) &&
				GameUtils.SquaredDistance(this.lastTapPos, pos) < maxSqrDistance)
				ChangeSeason();

			// The latest tap becomes the reference, so three quick taps can cast twice.
			lastTapPos = pos;
			lastTapTime = now;
		}
	}

	/// <summary>
	/// Swipes are ignored while paused, stopped, disabled, or in tako jump, flappy or JJD.
	/// </summary>
	void OnSwipe(SwipeEvent ev) {
		if(this.gameManager.IsPaused() || this.isStop || this.isTakoJump || this.isFlap ||
			this.isJJD || !this.enabled)
			return;

		Vector2 s = ev.dPos;
		// The larger axis wins: horizontal swipes change lane, upward swipes jump, and downward
		// swipes slide or end the flight early. Example: dPos (30, -50) is a downward swipe.
		if(Mathf.Abs(s.x) > Mathf.Abs(s.y)) {
			if(s.x > 0)
				ChangeLane(false);
			else
				ChangeLane(true);
		}			
		else if(s.y > 0)
			Jump();
		else {
			// Setting flyingTime to FLY_DURATION ends the level flight loop at its next check.
			if(this.isFlying)
				this.flyingTime = FLY_DURATION;
			else
				Slide();
		}
	}
	#endregion

	#region PowerUp
	public float GetSpeed() {
		return velocity.z;
	}

	/// <summary>
	/// After the run has stopped, only NONE is accepted. Magnet and coin x2 start or refresh a
	/// timed coroutine; barrier and double jump refill charges to the upgrade maximum instead of
	/// adding to them.
	/// </summary>
	public void SetPowerUp(GameEnum.PowerUp p) {
		if(isStop && p != GameEnum.PowerUp.NONE)
			return;

		switch(p) {
		case GameEnum.PowerUp.MAGNET:			
			GUIManager.Instance.ShowPowerUp(p, true);

			CoinController.SetMagnet(true);

			StartCoroutine(this.UsePowerUp(p));
			break;

		case GameEnum.PowerUp.COIN_X2:
			GUIManager.Instance.ShowPowerUp(p, true);

			StartCoroutine(this.UsePowerUp(p));
			break;

		// Charges are set, not added: picking a barrier with 1 of 3 left restores 3.
		case GameEnum.PowerUp.BARRIER:
			this.BarrierCount = this.maxBarrierCount;
			break;

		case GameEnum.PowerUp.DOUBLE_JUMP:
			this.DoubleJumpCount = this.maxDoubleJumpCount;
			break;

		// NONE and any other value turn off magnet and coin x2 through their setters, which also
		// zero their timers.
		default:
			if(this.UseMagnet)
				CoinController.SetMagnet(false);

			GUIManager.Instance.ShowPowerUp(p, true);

			this.UseMagnet = this.UseCoinX2 = false;
			break;
		}
	}

	/// <summary>
	/// The setter keeps the shield effect visible exactly when charges remain.
	/// </summary>
	private int BarrierCount {
		get {
			return this.barrierCount;
		}

		set {
			this.barrierCount = value;
			this.ShowBarrierFX(this.barrierCount > 0);
		}
	}

	/// <summary>
	/// The setter keeps the wing visible exactly when charges remain.
	/// </summary>
	private int DoubleJumpCount {
		get {
			return this.doubleJumpCount;
		}

		set {
			this.doubleJumpCount = value;
			this.wingObject.SetActive(this.doubleJumpCount > 0);
		}
	}

	/// <summary>
	/// Shows the wing only if charges remain and hides it otherwise.
	/// </summary>
	void ShowWing(bool show) {
		if(this.doubleJumpCount > 0)
			this.wingObject.SetActive(show);
		else if(this.wingObject.activeSelf)
			this.wingObject.SetActive(false);
	}

	/// <summary>
	/// Tries to absorb a hit with a barrier charge and returns true when the runner should carry
	/// on; false means the caller proceeds with the crash.
	/// </summary>
	internal bool UseBarrier(GameObject o) {
		// Flappy and JJD never absorb hits.
		if(this.isFlap || this.isJJD)	// No barrier and double jump for Flappy Tako and JJD (for now)
			return false;

		// When running out of landing area, collider turns off, so tako can pass through the ground.
		if(o.collider != null && !o.collider.enabled)
			return true;

		bool usedBarrier = false;

		// Nothing is absorbed without a charge.
		if(this.BarrierCount > 0) {
			// A fireball costs a charge with no further effect.
			if(o.CompareTag("Fireball")) {				
				this.BarrierCount--;
				usedBarrier = true;
			}
			else {
				// Objects named Ground are ignored on the yak. On foot they spend a charge by
				// disabling that collider for 0.2 seconds and forcing a jump, unless jumping is
				// locked, in which case nothing is spent.
				bool isGround = o.name.Contains("Ground");
				if(!this.isYakRide || !isGround) {
					bool hitObject = false;
					// The jump flags are cleared first so Jump treats the runner as grounded.
					if(isGround) {
						if(this.allowJump) {
							this.isJump = false;
							this.isCollideBelow = true;
							StartCoroutine(this.CDisableCollider(o.collider));
							this.Jump();
						}
						else
							return false;
					}
					else if(o.CompareTag("Tree")) {
						// A tree with a WorldTree pushes away its branches and trunk; a tree
						// without one is handled like any other object.
						WorldTree wt = o.GetComponent<WorldTree>();
						if(wt == null)
							hitObject = true;
						else {
							Transform[] branches = wt.GetChildrens();
							foreach(Transform t in branches)
								t.GetComponent<PushBehaviour>().PushAway();
							o.GetComponent<PushBehaviour>().PushAway();
						}
					}
					else {
						// Other objects are pushed away, and a running yak also plays its crash
						// clip.
						hitObject = true;
						if(o.CompareTag("YakRun"))
							o.animation.Play("Crash");											
					}

					// Walks up until the transform's great-grandparent is null, so the object
					// pushed away sits two levels below its hierarchy root; the hit object needs
					// at least a grandparent.
					if(hitObject) {
						Transform hit = o.transform;
						Transform parent = hit.parent.parent.parent;
						while(parent != null) {
							hit = hit.parent;
							parent = hit.parent.parent.parent;
						}
						hit.GetComponent<PushBehaviour>().PushAway();
					}

					// One charge is spent for ground, tree and other objects alike.
					BarrierCount--;
					usedBarrier = true;
				}
			}
		}

		// Absorbed hits play the broken-shield sound and effect, and a running tako plays the
		// barrier clip before resuming Run.
		if(usedBarrier) {
			if(barrierBrokenSFX == null)
				barrierBrokenSFX = SoundManager.LoadSFX("Barrier Broken");
			soundManager.PlaySFX(barrierBrokenSFX, 8);
			barrierBrokenFX.Play();
			if(takoAnimation.IsPlaying("Run")) {
				takoAnimation.Play("Use Barrier");
				takoAnimation.CrossFadeQueued("Run");
			}
		}

		return usedBarrier;
	}

	/// <summary>
	/// Lets the runner drop through a ground piece for 0.2 seconds, then restores its collider.
	/// </summary>
	IEnumerator CDisableCollider(Collider c) {
		c.enabled = false;
		yield return new WaitForSeconds(0.2f);
		c.enabled = true;
	}

	/// <summary>
	/// Spends one charge if any remain; the property setter hides the wing when the last one goes.
	/// </summary>
	private bool UseDoubleJump() {
		bool used = this.DoubleJumpCount > 0;
		if(used)
			this.DoubleJumpCount--;
		return used;
	}

	public float GetFlyDuration() {
		return FLY_DURATION;
	}

	public bool UsingMagnet {
		get {
			return UseMagnet;
		}
	}

	public bool UsingCoinX2 {
		get {
			return UseCoinX2;
		}
	}

	public bool UsingDoubleJump {
		get {
			return this.DoubleJumpCount > 0;
		}
	}

	public bool UsingBarrier {
		get {
			return this.BarrierCount > 0;
		}
	}

	public GameEnum.StaffType GetStaff() {
		return this.staff;
	}

	public float GetMana() {
		return this.mana;
	}

	public int GetManaMaximum() {
		return this.manaCapacity;
	}

	/// <summary>
	/// Indexes by the PowerUp value, matching the slots UsePowerUp counts down.
	/// </summary>
	public float GetPowerUpTime(GameEnum.PowerUp p) {
		return this.powerUpTimer[(int)p];
	}

	public float GetPowerUpTimeMaximum(GameEnum.PowerUp p) {
		return this.powerUpTime[(int)p];
	}
	#endregion

	#region Others
	/// <summary>
	/// Each tutorial step opens exactly one input and closes the others.
	/// </summary>
	public void TutorialJump() {
		this.allowSlide = this.allowCast = this.allowChangeLane = false;
		this.allowJump = true;
	}

	public void TutorialChangeLane() {
		this.allowSlide = this.allowCast = this.allowJump = false;
		this.allowChangeLane = true;
	}

	public void TutorialCast() {
		this.allowChangeLane = this.allowSlide = this.allowJump = false;
		this.allowCast = true;
	}

	public void TutorialSlide() {
		this.allowChangeLane = this.allowJump = this.allowCast = false;
		this.allowSlide = true;
	}

	/// <summary>
	/// Opens movement but keeps casting closed.
	/// </summary>
	public void TutorialPreCast() {
		allowChangeLane = true;
		allowJump = true;
		allowSlide = true;
		allowCast = false;
	}

	/// <summary>
	/// Sets all four gates at once; mode transitions use it to lock or release control.
	/// </summary>
	public void EnableInput(bool f) {
		this.allowChangeLane = this.allowJump = this.allowCast = this.allowSlide = f;
	}
	#endregion

	#region Season
	/// <summary>
	/// A double tap casts a season change when casting is allowed and the run is live, with no suit
	/// change or slide, in GameState NORMAL.
	/// </summary>
	void ChangeSeason() {
		if(!allowCast)
			return;
		if(isStop || this.isChangeSuit || this.isSliding ||
			this.gameManager.GetMode() != GameEnum.GameState.NORMAL)
			return;
			
		// With 100 mana or more, SeasonManager decides whether the change happens, and mana is
		// spent only when it reports success.
		if(mana >= COST_CHANGE_SEASON) {
			// The false argument is passed through to SeasonManager unchanged.
			if(Singleton<SeasonManager>.Instance.ChangeSeason(false)) {
				mana -= COST_CHANGE_SEASON;

				soundManager.PlaySFX(this.castSFX, CHANNEL_CAST);
				this.castParticleFX.Play();
				if(Singleton<SeasonManager>.Instance.CurrentSeason == GameEnum.SeasonType.WINTER)
					this.castSnowParticleFX.Play();
				StartCoroutine(this.AnimateCast());
			}
		}
		else {
			// Below the cost, the mana bar shakes and the failure sound plays.
			GUIManager gui = Singleton<GUIManager>.Instance;
			gui.ShakeManaBar();
			soundManager.PlaySFX(unableCastSFX, CHANNEL_CHANGE_LANE);
		}
	}	

	/// <summary>
	/// Plays Cast for 0.6 seconds, then picks the clip that fits the current state: yak ride, run,
	/// rising or falling.
	/// </summary>
	IEnumerator AnimateCast() {
		this.isCasting = true;		
		this.takoAnimation.Play("Cast");
		yield return new WaitForSeconds(0.6f);
		this.isCasting = false;		
			
		if(!this.isStop) {
			if(this.isYakRide)
				this.takoAnimation.Play("Yak Ride");
			else if(this.isCollideBelow)
				this.takoAnimation.Play("Run");
			else if(velocity.y > 0)
				this.takoAnimation.Play("Jump Up");
			else	
				this.takoAnimation.Play("Jump Down");
		}
	}
	#endregion

	/// <summary>
	/// Flight sequence: freeze the runner and pick a lane from the phone, play the transformation,
	/// then climb at 0.5 per step while tilting. Level flight at 0.6 follows, with only lane
	/// changes allowed, for 6 seconds or until the dragon is caught. The season clock is paused
	/// every step.
	/// </summary>
	IEnumerator FlyCoroutine(Transform phoneTransform) {
		UpdateLastVelocity();

		this.isSliding = false;
		this.doubleJump = false;
		this.isJump = false;
		this.changeLane = false;

		this.velocity.y = -0.1f;
		this.velocity.z = 0f;

		// The lane is taken from the sign of the phone's x, so dx and dxLast agree and no lane
		// change is pending.
		float phoneX = phoneTransform.position.x;
		if(phoneX < 0)
			this.dx = -1;
		else if(phoneX > 0)
			this.dx = 1;
		else
			this.dx = 0;
		this.dxLast = this.dx;

		// Suppresses grounding and gravity until the climb ends.
		this.isChangeSuit = true;

		EnableInput(false);

		// Waits for the whole transformation before flying.
		yield return StartCoroutine(this.ChangeToSuperTako(phoneTransform));

		this.superTakoAnimation.Play("Start Fly");
		yield return new WaitForSeconds(0.6f);

		// The climb speed is set on a physics step boundary.
		yield return new WaitForFixedUpdate();

		// Vertical speed only; z stays 0 during the climb.
		this.velocity.y = FLY_SPEED_Y;

		this.isFlying = true;
		this.isLanding = false;
		this.flyingTriggered = false;
		this.flyFinished = false;
		
		this.superTakoAnimation.Play("Fly");

		this.gameManager.SetState(GameEnum.GameState.FLY);
		// Coins are spawned ahead of the runner's current z.
		Singleton<MapManager>.Instance.SpawnFlyingCoin(this.runnerTransform.position.z);

		var seasonManager = Singleton<SeasonManager>.Instance;
		// The season clock is reset once here and paused on each step afterwards.
		seasonManager.ResetSeasonTime();

		Vector3 startEuler = this.runnerTransform.eulerAngles;
		Vector3 endEuler = new Vector3(90, 0, 0);

		// At y 10 the ratio is 0.5, so the tilt is halfway between the start angles and 90 degrees
		// on x.
		while(this.runnerTransform.position.y < FLY_POSY) {
			yield return new WaitForFixedUpdate();

            // r exceeds 1 if the last step overshoots 20, before the height is clamped below.
            var r = runnerTransform.position.y / FLY_POSY;
            runnerTransform.eulerAngles = Vector3.Lerp(startEuler, endEuler, r);

			seasonManager.PauseSeasonTime();
		}

		this.isChangeSuit = false;

		// Clamps the overshoot from the last climb step to exactly 20.
		Vector3 newPos = this.runnerTransform.position;
		newPos.y = FLY_POSY;
		this.runnerTransform.position = newPos;
		this.velocity.y = 0;
		this.velocity.z = FLY_SPEED_Z;

		// Catch dragon
		DragonController dragon = this.gameManager.Dragon;
		// Catch mode is active only for the level flight and ends just after the loop.
		dragon.EnterCatchMode();
		
		// Only lane changes are allowed during level flight.
		TutorialChangeLane();

		yield return new WaitForFixedUpdate();
		
		// Starts at one step's time because one fixed step was just waited.
		flyingTime = Time.fixedDeltaTime;
		var dragonCaught = dragon.IsCaught;
		ShowFlyFX(true);
		// Ends on timeout, on a catch, or when a crash clears isFlying.
		while(this.isFlying && flyingTime < FLY_DURATION && !dragonCaught) {
			seasonManager.PauseSeasonTime();
			
			yield return new WaitForFixedUpdate();
			flyingTime += Time.fixedDeltaTime;
			dragonCaught = dragon.IsCaught;
		}
		seasonManager.PauseSeasonTime();
		
		dragon.ExitCatchMode();
		
		// A catch centres the runner and starts CCatchDragon; otherwise the super tako turns level
		// and starts landing.
		if(dragonCaught) {
			this.dxLast = this.dx = 0;
			Vector3 pos = this.runnerTransform.position;
			pos.x = 0;
			this.runnerTransform.position = pos;

			if(this.isFlying && !this.isStop) {
				ShowFlyFX(false, false);
				StartCoroutine(this.CCatchDragon());
			}
		}
		else if(this.isFlying && !this.isStop) {
			// The overlay fades out on a normal landing; a catch hides it at once.
			ShowFlyFX(false);

			this.runnerTransform.eulerAngles = Vector3.zero;
			this.velocity.y = LANDING_SPEED_Y;
			// Landing forward speed is 0.6 × 0.8 = 0.48.
			this.velocity.z = FLY_SPEED_Z * 0.8f;

			this.isFlying = false;
			this.isLanding = true;
			
			this.superTakoAnimation.CrossFade("Pre Landing");
			this.superTakoAnimation.CrossFadeQueued("Landing");
		}
	}


	/// <summary>
	/// Stops forward motion, waits for any lane change to finish, plays the catch, and attaches the
	/// dragon to the super tako's neck. It then starts landing at MIN_SPEED while easing the tilt
	/// level and moving the dragon sideways over 0.5 seconds.
	/// </summary>
	IEnumerator CCatchDragon() {
		EnableInput(false);

		velocity.z = 0;
		// Waiting for the lane snap keeps the catch centred at x 0 set by FlyCoroutine.
		while(changeLane)
			yield return null;

		Singleton<CameraController>.Instance.ChangeView(GameEnum.GameState.CATCH_DRAGON);
		DragonController dragon = Singleton<GameManager>.Instance.Dragon;
		Transform dragonTransform = dragon.transform;
		Animation dragonAnimation = dragonTransform.animation;

		this.superTakoAnimation.Play("Catch Dragon");
		dragonAnimation.Play("Caught");
		yield return new WaitForSeconds(this.superTakoAnimation["Catch Dragon"].length);

		// Parenting to the neck bone makes the dragon follow the super tako through the landing.
		dragonTransform.parent = this.superTakoDragonParent;
		dragonTransform.localPosition = new Vector3(0, 0, 12f);
		dragonTransform.localEulerAngles = new Vector3(0, 0, 90);

		// Setting isLanding makes the next touchdown run CChangeToTako.
		this.velocity.y = LANDING_SPEED_Y;
		this.velocity.z = MIN_SPEED;

		this.isFlying = false;
		this.isLanding = true;

		this.superTakoAnimation.CrossFade("Pre Landing Dragon");
		this.superTakoAnimation.CrossFadeQueued("Landing Dragon");

		dragonAnimation.Play("Caught Carried");

		Vector3 superEulerAngles = this.superTakoTransform.eulerAngles;
		Vector3 targetDragonLocalPos = new Vector3(5f, 0, 12f);

		float elapsedTime = 0f;
		float dragonPosDur = 0.5f;
		float posMod = 1f / dragonPosDur;
		while(elapsedTime < dragonPosDur) {
			yield return null;
			elapsedTime += Time.deltaTime;
			float r = elapsedTime * posMod;
			// Each step lerps from the current value with a growing factor, so the target is
			// reached when r hits 1 at 0.5 seconds.
			superEulerAngles.x = Mathf.Lerp(superEulerAngles.x, 0, r);
			this.superTakoTransform.eulerAngles = superEulerAngles;
			dragonTransform.localPosition = Vector3.Lerp(dragonTransform.localPosition, targetDragonLocalPos, r);
		}
	}


	void AccelerateTo(float speed, float dur = 1f) {
		StartCoroutine(this.CAccelerateTo(speed, dur));
	}

	/// <summary>
	/// Lerps z from its current value to the target over dur in fixed steps, with the panic face
	/// during the ramp. Example: 0 to 0.7 over 1 second passes 0.35 at half a second.
	/// </summary>
	IEnumerator CAccelerateTo(float speed, float dur) {
		// The target is saved as lastVelocity first, so a mode entered mid-ramp returns to the
		// full speed.
		this.lastVelocity.z = speed;

		SetTakoFace(FACE_PANIC);
		takoAnimation.CrossFade("Run Start", 0.2f);
		
		float startSpeed = velocity.z;
		float targetSpeed = speed;
		float elapsedTime = 0f;
		float mod = 1f/ dur;
		
		// A stop aborts the ramp, and the valentine world jumps straight to the target.
		while(elapsedTime < dur) {
            yield return new WaitForFixedUpdate();
            elapsedTime += Time.fixedDeltaTime;
			float r = elapsedTime * mod;
			if(this.isStop)
				break;
			if(this.newWorld == GameEnum.GameWorld.Valentine) {
				velocity.z = speed;
				break;
			}
			velocity.z = Mathf.Lerp(startSpeed, targetSpeed, r);		
		}
		
		// Run replaces Run Start only if Run Start is still playing and the world is not
		// valentine.
		if(this.takoAnimation.IsPlaying("Run Start"))
			if(this.newWorld != GameEnum.GameWorld.Valentine)
				takoAnimation.CrossFade("Run");

		SetTakoFace(FACE_NORMAL);
	}


	/// <summary>
	/// Ends a landing: plays the finish clip at half speed, swaps back to the tako body, and runs
	/// the dragon escape if it was caught. It then returns to NORMAL, shows the staff and ramps to
	/// lastVelocity.
	/// </summary>
	IEnumerator CChangeToTako() {
		EnableInput(false);
		// Forward motion stops for the finish clip; AccelerateTo brings it back at the end.
		velocity.z = 0;
		var seasonManager = Singleton<SeasonManager>.Instance;
		seasonManager.ResetSeasonTime();

		DragonController dragon = Singleton<GameManager>.Instance.Dragon;
		bool dragonCaught = dragon.IsCaught;
		string finishAnim = dragonCaught ? "Finish Dragon" : "Finish";

		// At speed 0.5 the clip takes twice its length to finish.
		AnimationState finishState = this.superTakoAnimation[finishAnim];
		finishState.speed = 0.5f;
		this.superTakoAnimation.Play(finishAnim);

		while(finishState.time < finishState.length)
			yield return null;

		seasonManager.ResetSeasonTime();
		// The tako reappears where the super tako stands.
		this.takoTransform.position = this.runnerTransform.position;
		this.runnerTransform = this.takoTransform;
		this.runnerController = this.takoController;
		this.runnerAnimation = this.takoAnimation;
		this.superTakoTransform.gameObject.SetActive(false);
		this.SetRenderer(this.takoRenderer, true);
		
		// Escape sequence: the dragon panics for one second, escapes with a sound, pays 50 coins
		// (100 with coin x2) and a popup, then flies off while the tako is knocked back.
		if(dragonCaught) {
			Transform dragonTransform = dragon.transform;
			Animation dragonAnimation = dragonTransform.animation;
			
			dragonTransform.parent = null;
			dragonTransform.position = runnerTransform.position + new Vector3(0, 1f, 1f);
			dragonTransform.eulerAngles = Vector3.zero;
			
			SetTakoFace(FACE_PANIC);
			
			dragonAnimation.Play("Caught Panic");
			takoAnimation.Play("Carry Panic");

			// Waits in 0.5-second pieces so the season clock can be paused between them.
			float dur = 1f;
			float elapsedTime = 0;
			while(elapsedTime < dur) {
				yield return new WaitForSeconds(0.5f);
				elapsedTime += 0.5f;
				seasonManager.PauseSeasonTime();
			}

			// Both sounds are loaded on first use.
			if(dragonEscapeSFX == null)
				dragonEscapeSFX = SoundManager.LoadSFX("Dragon Escape");
			if(catchCoinSFX == null)
				catchCoinSFX = SoundManager.LoadSFX("LaguLogoBelraLin_speed_up");

			soundManager.StopBGM();
			soundManager.PlaySFX(dragonEscapeSFX, 0);
			dragonAnimation.CrossFade("Caught Escape", 0.2f);
			yield return new WaitForSeconds(dragonAnimation["Caught Escape"].length);

			seasonManager.PauseSeasonTime();
			soundManager.PlaySFX(catchCoinSFX, CHANNEL_JUMP);
			Singleton<ParticleManager>.Instance.PlayCoinBurstFX(runnerTransform.position);
			AddCoin(50);
			ShowPlusObject(plus50Object);

			dragonAnimation.CrossFade("Fly Up");
			dragon.Escape();

			takoAnimation.CrossFade("Carry Knockback", 0.2f);
			SetTakoFace(FACE_HURT);
			// Knockback
			Vector3 takoPos = takoTransform.position;
			// The backward step eases from 0.3 to 0 over the knockback clip, averaging 0.15 per
			// physics step.
			float knockbackSpeed = 0.3f;
			dur = takoAnimation["Carry Knockback"].length;
			elapsedTime = 0f;
			float mod = 1f / dur;
			while(elapsedTime < dur) {
				yield return new WaitForFixedUpdate();
				elapsedTime += Time.fixedDeltaTime;
				float r = elapsedTime * mod;
				// The tako's transform is set directly, so the controller's collisions play no
				// part.
				takoPos.z -= Mathf.Lerp(knockbackSpeed, 0f, r);
				takoTransform.position = takoPos;
			}
			seasonManager.PauseSeasonTime();

			dragonAnimation.CrossFade("Fly Forward");
			dragonTransform.localScale = DragonController.PLAY_SCALE;

			dragon.Play();
		}

		// NORMAL is set before the staff returns and the speed ramp starts.
		gameManager.SetState(GameEnum.GameState.NORMAL);
		yield return null;
		this.staffs[(int)staff].SetActive(true);
		// Ramps from 0 back to the speed saved before the flight.
		AccelerateTo(lastVelocity.z, 1f);

		yield return new WaitForSeconds(1.0f);
		// Input stays closed when the valentine world is current and its ground has already been
		// applied, leaving control to the cupid flow.
		if(this.newWorld != GameEnum.GameWorld.Valentine || this.checkGround)
			EnableInput(true);
		this.flyFinished = true;
	}


	/// <summary>
	/// Moves the hidden tako to the phone and brings the super tako out in front of it, facing
	/// back. After the phone's Open clip is half done, it walks out in two 0.25-second arcs, then
	/// poses with the smile face and plays the super effect.
	/// </summary>
	IEnumerator ChangeToSuperTako(Transform phoneTransform) {
		Animation phoneAnimation = phoneTransform.GetComponent<Animation>();
		
		// The tako is left at the phone, so switching back later starts from where the super tako
		// lands.
		this.takoTransform.position = phoneTransform.position;

		Singleton<CameraController>.Instance.ChangeView(GameEnum.GameState.FLY_POSE);

		// The super tako takes the tako's rotation, then is turned to face 180 degrees below.
		superTakoTransform.position = phoneTransform.position + new Vector3(0, 0.03f, 0.5f);
		superTakoTransform.rotation = runnerTransform.rotation;
		this.runnerTransform = superTakoTransform;
		this.runnerController = superTakoController;
		this.runnerAnimation = superTakoAnimation;

		// Hiding the tako's renderers, rather than the object, keeps its components active.
		this.SetRenderer(this.takoRenderer, false);
		this.staffs[(int)staff].SetActive(false);
		this.superTakoTransform.gameObject.SetActive(true);

		this.superTakoFaceMat.mainTexture = superTakoFaceTex[0];
		this.runnerTransform.eulerAngles = new Vector3(0, 180f, 0);

		// The wait reads the clip's time, so a non-looping clip stopping early at 0 would keep
		// this waiting.
		AnimationState boothOpenState = phoneAnimation["Open"];
		
		phoneAnimation.Play("Open");
		
		// The super tako starts its clip when the phone is half open.
		float halfOpenTime = boothOpenState.length / 2f;
		while(boothOpenState.time < halfOpenTime)
			yield return null;
		this.superTakoAnimation.Play("Start");

		var sm = Singleton<SeasonManager>.Instance;
		Vector3 superTakoPos = runnerTransform.position;
		float walkOutDuration = 0.25f;
		// Each arc steps 0.05 in y and -0.28 in z per physics step, first rising then falling.
		while(walkOutDuration > 0) {
			superTakoPos.y += 0.05f;
			superTakoPos.z -= 0.28f;
			runnerTransform.position = superTakoPos;
			walkOutDuration -= Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
			sm.PauseSeasonTime();
		}
		
		walkOutDuration = 0.25f;
		while(walkOutDuration > 0) {
			superTakoPos.y -= 0.05f;
			superTakoPos.z -= 0.28f;
			runnerTransform.position = superTakoPos;
			walkOutDuration -= Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
			sm.PauseSeasonTime();
		}
		// Waits for the Start clip to end before posing.
		AnimationState superStartState = superTakoAnimation["Start"];
		while(superStartState.time < superStartState.length)
			yield return null;

		runnerTransform.position = superTakoPos;
		this.superTakoFaceMat.mainTexture = superTakoFaceTex[1];
		this.superTakoAnimation.Play("Pose");

		yield return new WaitForSeconds(0.5f);
		
		this.superFXObject.SetActive(true);

		// The effect's AudioSource is played only when sound effects are not muted.
		if(!soundManager.isSFXMute())
			this.superSFX.Play();
		
		yield return new WaitForSeconds(1f);
		
		sm.ResetSeasonTime();
		this.superFXObject.SetActive(false);
	}

	/// <summary>
	/// Adds n up to capacity, with nothing added at or above it; for example, 99.5 plus 2 gives
	/// 100.
	/// </summary>
	void AddMana(float n) {
		if(this.mana < this.manaCapacity) {
			this.mana += n;
			if(this.mana > this.manaCapacity)
				this.mana = this.manaCapacity;
		}
	}

	/// <summary>
	/// Adds manaRate every 0.2 seconds until the run stops.
	/// </summary>
	IEnumerator RegenMana() {
		while(!this.isStop) {
			this.AddMana(this.manaRate);
			yield return new WaitForSeconds(DELAY_MANA_RATE);
		}
	}

	/// <summary>
	/// Freezes or resumes the power-up countdown without ending the effects.
	/// </summary>
	internal void PausePowerUp (bool pause) {
		pausePowerUp = pause;
	}

	/// <summary>
	/// If the same power-up is already active, this only refills its timer, and the running
	/// instance counts down the new time. Otherwise it activates, counts down frame time while not
	/// paused or stopped, then deactivates and hides its GUI.
	/// </summary>
	IEnumerator UsePowerUp(GameEnum.PowerUp p) {
		int i = (int)p;
		bool magnet = p == GameEnum.PowerUp.MAGNET;
		// The refill branch returns without waiting, so no second loop starts.
		if((magnet && this.UseMagnet) || (!magnet && this.UseCoinX2))
			powerUpTimer[i] = powerUpTime[i];
		else {
			this.powerUpTimer[i] = this.powerUpTime[i];

			if(magnet)
				this.UseMagnet = true;
			else
				this.UseCoinX2 = true;

			// Counting starts on the next frame.
			yield return null;
			// A stop ends the loop early and also deactivates the power-up.
			while(!this.isStop && this.powerUpTimer[i] > 0f) {
				if(!this.pausePowerUp)
					this.powerUpTimer[i] -= Time.deltaTime;
				yield return null;
			}

			if(magnet)
				this.UseMagnet = false;
			else
				this.UseCoinX2 = false;

			GUIManager.Instance.ShowPowerUp(p, false);
		}
	}

	/// <summary>
	/// Enables or disables every renderer in the array.
	/// </summary>
	void SetRenderer(Renderer[] renderer, bool enabled) {
		for(int i = 0; i < renderer.Length; i++)
			renderer[i].enabled = enabled;
	}

	public Transform RunnerTransform {
		get {
			return this.runnerTransform;
		}
	}

	public Vector3 RunnerPosition {
		get {
			return this.runnerTransform.position;
		}
	}

	/// <summary>
	/// Starts the candy splash when melting and stops it otherwise, only changing it when the state
	/// differs.
	/// </summary>
	public void OnCandyMelt(bool melt) {
		if(melt) {
			if(!this.candySplashFX.isPlaying)
				this.candySplashFX.Play();
		}
		else if(this.candySplashFX.isPlaying)
			this.candySplashFX.Stop();
	}

	/// <summary>
	/// External speed change, applied only during normal running; all special modes and the suit
	/// change ignore it.
	/// </summary>
	public void Accelerate(float acceleration) {
		if(this.isChangeSuit || this.isTakoJump || this.isFlap || this.isJJD
			|| this.IsFly || this.isYakRide || this.cupidMiniGame)
			return;

		velocity.z += acceleration;

		// Positive values are capped at 0.9. Negative ones also cut jumpSpeed and lateral speed by
		// the same amount, floored at 0. Example: -0.2 at 0.7 gives z 0.5, jumpSpeed 0.7, x 0.4
		// and Run at about 1.07.
		if(acceleration > 0) {
			if(velocity.z > MAX_SPEEDZ)
				velocity.z = MAX_SPEEDZ;
		}
		else {
			jumpSpeed += acceleration;
			if(jumpSpeed < 0)
				jumpSpeed = 0;

			velocity.x += acceleration;
			if(velocity.x < 0)
				velocity.x = 0;

			// Below 0.3 the runner stops, only casting stays allowed, and the fall-front game over
			// plays.
			if(velocity.z < MIN_SPEED) {
				velocity.z = 0;
				velocity.x = 0;
				this.TutorialCast();
				UpdateLastVelocity();
				Singleton<CameraController>.Instance.ChangeView(GameEnum.GameState.GAME_OVER);
				StopThenFallFront();
			}
		}		

		// Run clip speed follows the new forward speed; the yak's clip follows too while mounted.
		float animSpeed = ANIM_RUN_SPEED * (velocity.z / NORMAL_VELOCITY.z);		
		takoAnimation["Run"].speed = animSpeed;
		if(this.isRidingYak)
			this.runnerAnimation["Run"].speed = animSpeed;
	}

	/// <summary>
	/// Example: at z 0.9 the loop lasts 0.7 - 0.45 = 0.25 seconds.
	/// </summary>
	private float SlideDuration {
		get {
			return SLIDE_BASEDURATION - this.velocity.z * 0.5f;
		}
	}

	/// <summary>
	/// The short collider is applied first and restored at the end whatever happens. Each clip step
	/// checks that no other action or mode took over, so an interrupted slide leaves the other clip
	/// playing.
	/// </summary>
	IEnumerator AnimateSlide() {
		this.isSliding = true;

		// Radius is unchanged in value since SLIDE_RADIUS equals DEFAULT_RADIUS.
		this.takoController.center = SLIDE_CENTER;
		this.takoController.radius = SLIDE_RADIUS;
		this.takoController.height = SLIDE_HEIGHT;

		// Down 0.17 s, loop for SlideDuration, up 0.13 s, then Run.
		if(!this.isCasting && !this.isJump && !this.isYakRide && !this.isTakoJump
			&& !this.isFlap && !this.isJJD && !this.isStop) {
			this.soundManager.PlaySFX(slideSFX, CHANNEL_JUMP);
			this.takoAnimation.Play("Slide Down");
			yield return new WaitForSeconds(0.17f);
			if(!this.isCasting && !this.isJump && !this.isYakRide && !this.isTakoJump
				&& !this.isFlap && !this.isJJD && !this.isStop) {
				this.takoAnimation.Play("Slide Loop");
				yield return new WaitForSeconds(this.SlideDuration);
				if(!this.isCasting && !this.isJump && !this.isYakRide && !this.isTakoJump
					&& !this.isFlap && !this.isJJD && !this.isStop) {
					this.takoAnimation.Play("Slide Up");
					yield return new WaitForSeconds(0.13f);
					if(!this.isCasting && !this.isJump && !this.isYakRide && !this.isTakoJump
						&& !this.isFlap && !this.isJJD && !this.isStop)
						this.takoAnimation.Play("Run");
				}
			}
		}

		// Restored even after an interruption, so a slide cannot leave the short collider behind.
		this.takoController.center = DEFAULT_CENTER;
		this.takoController.radius = DEFAULT_RADIUS;
		this.takoController.height = DEFAULT_HEIGHT;
		
		this.isSliding = false;
	}

	/// <summary>
	/// Plays the rise and fall clips of the current runner, and the riding clips on the yak, by
	/// waiting for y speed to stop rising and then for ground contact.
	/// </summary>
	IEnumerator AnimateJump() {
		if(!this.isChangeSuit && !this.isCasting && !this.isStop && !this.isFlap && !this.isJJD) {
			this.runnerAnimation.Play("Jump Up");
			if(this.isRidingYak)
				takoAnimation.Play("Yak Ride Jump Up");

			// The peak is detected by y speed, which gravity in the movement routine lowers.
			while(this.velocity.y > 0)	// Waiting for jump peak
				yield return new WaitForFixedUpdate();

			if(!this.isChangeSuit && !this.isCasting && !this.isStop && !this.isFlap && !this.isJJD) {
				this.runnerAnimation.Play("Jump Down");
				if(this.isRidingYak)
					takoAnimation.Play("Yak Ride Jump Down");

				// Waits until grounded or stopped.
				while(!this.isCollideBelow && !this.isStop)		// Falling down
					yield return new WaitForFixedUpdate();

				// The cupid game and a stopped runner keep the current clip instead of Run.
				if(this.cupidMiniGame || velocity.z == 0)
					yield break;

				if(!this.isChangeSuit && !this.isCasting && !this.isStop && !this.isFlap && !this.isJJD) {
					this.runnerAnimation.Play("Run");
					if(this.isRidingYak)
						takoAnimation.Play("Yak Ride");
				}
			}
		}
	}


	/// <summary>
	/// Stops a runner that slowed below MIN_SPEED: sets the candy fall type, plays Fall Front and
	/// hands over to StopMovement.
	/// </summary>
	void StopThenFallFront() {
		this.gameOverType = GameEnum.GameOverType.FALL_CANDY;

		MapManager.OnWorldChanged -= this.OnWorldChanged;

		this.isStop = true;
		this.changeLane = false;
		this.EnableInput(false);

		this.takoAnimation.Play("Fall Front");
		this.soundManager.PlaySFX(crashSFX, CHANNEL_JUMP);

		StartCoroutine(this.StopMovement());
	}

	/// <summary>
	/// Trips the tako with a small hop of 0.2, waits 0.2 seconds, then waits until it lands or
	/// reaches y 0 before StopMovement.
	/// </summary>
	IEnumerator FallFront() {
		this.gameOverType = GameEnum.GameOverType.FALL_FRONT;		
		MapManager.OnWorldChanged -= OnWorldChanged;
		this.isStop = true;
		this.changeLane = false;
		this.EnableInput(false);

		// isStop is already set, but UpdateMovementNormal still moves the body, so the hop and
		// gravity play out.
		this.velocity.y = 0.2f;
		this.takoAnimation.Play("Fall Front");
		soundManager.PlaySFX(crashSFX, CHANNEL_JUMP);

		// The wait lets the hop leave the ground before landing is checked.
		yield return new WaitForSeconds(0.2f);
		while(!this.isCollideBelow && RunnerPosition.y > 0)
			yield return null;
		StartCoroutine(this.StopMovement());
	}

	/// <summary>
	/// Same trip sequence with a higher hop of 0.31, used for bushes.
	/// </summary>
	IEnumerator FallFront2() {
		this.gameOverType = GameEnum.GameOverType.FALL_FRONT;		
		MapManager.OnWorldChanged -= OnWorldChanged;
		this.isStop = true;
		this.changeLane = false;
		this.EnableInput(false);

		this.velocity.y = 0.31f;
		this.takoAnimation.Play("Fall Front");
		soundManager.PlaySFX(crashSFX, CHANNEL_JUMP);

		yield return new WaitForSeconds(0.2f);
		while(!this.isCollideBelow && RunnerPosition.y > 0)
			yield return null;
		StartCoroutine(this.StopMovement());
	}

	/// <summary>
	/// Knocks the thrown tako back with -0.6 z decaying by 0.2 per step, about three steps, before
	/// StopMovement.
	/// </summary>
	IEnumerator YakRideTakoFall(CharacterController rController, Animation rAnimation) {
		MapManager.OnWorldChanged -= this.OnWorldChanged;

		this.isStop = true;
		this.EnableInput(false);

		// A local vector, so the runner's own velocity is not changed.
		Vector3 v = Vector3.zero;
		v.z = -0.6f;
		rAnimation.Play("Yak Ride Tako Crash");
		soundManager.PlaySFX(crashSFX, CHANNEL_JUMP);
		while(v.z < 0) {
			rController.Move(v);
			v.z = v.z + 0.2f;
			yield return new WaitForFixedUpdate();
		}

		StartCoroutine(this.StopMovement());
	}


	/// <summary>
	/// Hides the current staff and shows the requested one, instantiating it the first time under
	/// the hand bone with the prefab's local transform. It then notifies the GUI and listeners and
	/// sets manaRate.
	/// </summary>
	public void ChangeStaff(GameEnum.StaffType s) {
		this.staffs[(int)this.staff].SetActive(false);
		
		int idx = (int)s;
		if(this.staffs[idx] == null) {
			// The prefab path uses the lowercase name of the StaffType value.
			GameObject go = Resources.Load<GameObject>("Prefabs/Costume/Staff/" + s.ToString().ToLower());
			GameObject instGo = (GameObject)Instantiate(go);
			// The copied local transform comes from the prefab asset, not the instance.
			Transform t = go.transform, instT = instGo.transform;

			instT.parent = this.takoRightArm;
			instT.localPosition = t.localPosition;
			instT.localRotation = t.localRotation;
			instT.localScale = t.localScale;
			this.staffs[idx] = instGo;
		}
		else
			this.staffs[idx].SetActive(true);
		
		// The staff is recorded before listeners run, so GetStaff returns the new value inside
		// them.
		this.staff = s;
		Singleton<GUIManager>.Instance.ChangeStaff(s);
		if(onStaffChangedEvents != null)
			this.onStaffChangedEvents(s);

		// Mana per 0.2-second tick; for example, LEVEL4 at 1.6 gives 8 mana per second, and the
		// default 1.2 gives 6.
		switch(s) {
		case GameEnum.StaffType.LEVEL2:
            this.manaRate = 0.8f;
            break;
        case GameEnum.StaffType.LEVEL4:
            this.manaRate = 1.6f;
            break;
		case GameEnum.StaffType.LEVEL5:
            this.manaRate = 2.4f;
            break;
		case GameEnum.StaffType.GRINNINGDRAGON_STAFF:
            this.manaRate = 1.8000001f;
            break;
		default:
            this.manaRate = 1.2f;
            break;
		}
	}
	#region StopAndGo
	/// <summary>
	/// Zeroes forward speed without stopping the run.
	/// </summary>
	public void HaltRun() {
		this.velocity.z = 0f;
	}

	/// <summary>
	/// Halts and marks the run stopped, which also ends RegenMana and power-up loops.
	/// </summary>
	public void StopRun() {
		HaltRun();
		this.isStop = true;
		MapManager.OnWorldChanged -= this.OnWorldChanged;
	}

	/// <summary>
	/// With accelerate, ramps from 0 to normal speed over one second; otherwise it jumps to normal
	/// speed and crossfades into Run.
	/// </summary>
	public void StartRun(bool accelerate = false) {
		if(accelerate) {
			this.velocity.z = 0f;
			this.AccelerateTo(NORMAL_VELOCITY.z, 1f);
		}
		else {
			takoAnimation.CrossFade("Run", 0.1f);
			this.velocity.z = NORMAL_VELOCITY.z;
		}
	}

	/// <summary>
	/// Ramps from 0 to the given speed over one second.
	/// </summary>
	public void StartRun(float toSpeed) {
		this.velocity.z = 0f;
		this.AccelerateTo(toSpeed, 1f);
	}
	#endregion


	public GameEnum.GameOverType GetGameOverType() {
		return this.gameOverType;
	}


	public bool IsJump() {
		return this.isJump;
	}

	public bool IsChangeLane() {
		return this.changeLane;
	}

	public bool IsSlide() {
		return this.isSliding;
	}

	public bool IsCast() {
		return this.isCasting;
	}


	/// <summary>
	/// A tree crash becomes BURNT with the burnt face when BurnableBehaviour reports a burn; every
	/// other type uses the hurt face.
	/// </summary>
	public void SetGameOverType(GameEnum.GameOverType type) {
		if(type == GameEnum.GameOverType.TREE_CRASH && BurnableBehaviour.IsBurnt) {
			this.gameOverType = GameEnum.GameOverType.BURNT;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_BURN];
		}
		else {
			this.gameOverType = type;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_HURT];
		}
	}


	/// <summary>
	/// Caller-supplied variant: BURNT requires both the caller's flag and the global burn state.
	/// </summary>
	public void SetGameOverTreeCrash(bool hitByBurnable) {
		if(hitByBurnable && BurnableBehaviour.IsBurnt) {
			this.gameOverType = GameEnum.GameOverType.BURNT;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_BURN];
		}
		else {
			this.gameOverType = GameEnum.GameOverType.TREE_CRASH;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_HURT];
		}
	}


	/// <summary>
	/// Object variant: BURNT when the hit object's own burn has started.
	/// </summary>
	void SetGameOverTreeCrash(BurnableBehaviour bb) {
		if(bb != null && bb.IsBurnStarted) {
			this.gameOverType = GameEnum.GameOverType.BURNT;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_BURN];
		}
		else {
			this.gameOverType = GameEnum.GameOverType.TREE_CRASH;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_HURT];
		}
	}


	/// <summary>
	/// Marks a chest as obtained; Reset clears it.
	/// </summary>
	public void ObtainChest() {
		this.chest = true;
	}


	public bool HasChest() {
		return this.chest;
	}

	/// <summary>
	/// Adds a listener; OnDestroy drops them all.
	/// </summary>
	public void AddOnStaffChangedListener(OnStaffChanged listener) {
		this.onStaffChangedEvents += listener;
	}


	/// <summary>
	/// Clearing the event releases the listener references when the component is destroyed.
	/// </summary>
	void OnDestroy() {
		this.onStaffChangedEvents = null;
	}

	#region FlappyTako

	/// <summary>
	/// Enters the flappy mini game from running, or first leaves a flight landing, then saves
	/// position and speed for the return.
	/// </summary>
	public void EnterFlap(GameEnum.GameWorld world = GameEnum.GameWorld.Normal) {
		if(this.isStop)
			return;

		if(this.isLanding) {	// from flying tako landing
			this.isLanding = false;
			this.takoTransform.position = this.runnerTransform.position;
			this.runnerTransform = this.takoTransform;
			this.runnerController = this.takoController;
			this.runnerAnimation = this.takoAnimation;
			this.superTakoTransform.gameObject.SetActive(false);
			this.SetRenderer(this.takoRenderer, true);
			this.staffs[(int)staff].SetActive(true);
			this.gameManager.SetState(GameEnum.GameState.NORMAL);
		}
		// ExitFlap returns the runner to this point.
		lastPos = this.runnerTransform.position;
		this.UpdateLastVelocity();
		StartCoroutine(this.PreFlap(world));
		this.ShowBarrierFX(false);
	}


	/// <summary>
	/// Fades to white, places the runner at y 70 above the saved z, loads the flappy map and rides
	/// the flappy yak facing 180 degrees. After the 2-second fade back, it starts the glide toward
	/// negative z.
	/// </summary>
	IEnumerator PreFlap(GameEnum.GameWorld world) {
		// With the component disabled, no movement routine runs during the fade.
		this.enabled = false;
		this.isFlap = true;
		this.velocity = Vector3.zero;
		this.takoAnimation.Stop();

		// Fade lengths here are fixed at 1 and 2 seconds.
		float halfDelay = 1f;
		FadeManager.Instance.StartFade(true, Color.white, halfDelay);
		yield return new WaitForSeconds(halfDelay + 0.1f);

		// Init Flappy position
		this.runnerTransform.position = new Vector3(0, 70f, this.lastPos.z);
		// FlappyManager supplies the first checkpoint ahead of the start z.
		this.zCheckpoint = FlappyManager.GetFirstCheckpoint(this.runnerTransform.position.z);

		this.doubleJump = this.isJump = this.isSliding = this.isFlying = this.isLanding = false;

		BurnableBehaviour.SetEnableSFX(false);

		MapManager.Instance.LoadFlapMap(world);

		var gm = GameManager.Instance;
		gm.SetState(GameEnum.GameState.FLAP);

		this.flappyObject.SetActive(true);
		this.flappyAnimation.Play("Glide");
		this.takoAnimation.Play("Flappy Ride");
		// Step offset is set to 0 so the controller does not step over obstacles in this mode.
		this.takoController.center = FLAP_CENTER;
		this.takoController.height = FLAP_HEIGHT;
		this.takoController.stepOffset = 0f;
		this.takoTransform.eulerAngles = new Vector3(0, 180f, 0);

		EnableInput(false);

		yield return new WaitForSeconds(0.2f);

		this.enabled = true;
		// Movement is enabled but frozen by firstFlap until the fade back completes.
		this.firstFlap = true;
		FadeManager.Instance.StartFade(false, Color.white, 2f);
		yield return new WaitForSeconds(2f);
		// Glide starts at y -0.15 and z -0.3 per step, and taps flap from here on.
		this.firstFlap = false;
		MapManager.Instance.StartFlapMap(world);
		this.velocity.y = -0.15f;
		this.velocity.z = -0.3f;
		this.flapping = true;
	}

	/// <summary>
	/// Runs at most once per entry because of the isFlap check. It restores the saved position,
	/// normal state and standing collider, then ExitFlapCoroutine waits a second before restoring
	/// speed and input.
	/// </summary>
	void ExitFlap() {
		if(!this.isFlap)
			return;

		// Clearing flapping first makes OnTap and collisions stop acting on the glide.
		this.flapping = false;
		// Rotation is reset because the flappy ride turned the tako to 180 degrees.
		this.runnerTransform.position = this.lastPos;		
		this.runnerTransform.rotation = Quaternion.identity;
		this.velocity = Vector3.zero;

		FadeManager.Instance.StartFade(false, Color.white, 1f);

		var gm = GameManager.Instance;
		gm.SetState(GameEnum.GameState.NORMAL);

		BurnableBehaviour.SetEnableSFX(true);

		this.flappyAnimation.Stop();
		this.flappyObject.SetActive(false);
		this.plus10Object.SetActive(false);
		this.takoController.center = DEFAULT_CENTER;
		this.takoController.height = DEFAULT_HEIGHT;
		this.takoController.stepOffset = DEFAULT_STEPOFFSET;
		this.takoTransform.eulerAngles = new Vector3(0, 0, 0);

		MapManager.Instance.CleanFlapMap();

		StartCoroutine(this.ExitFlapCoroutine());

		if(this.BarrierCount > 0)
			this.ShowBarrierFX(true);
	}


	/// <summary>
	/// Shows Run for one frame then stops it, holds still for a second with the component disabled,
	/// and only then clears isFlap and restores speed and input.
	/// </summary>
	IEnumerator ExitFlapCoroutine() {
		this.enabled = false;
		this.takoAnimation.Play("Run");
		// One frame lets Run be applied before Stop freezes that pose.
		yield return null;
		this.takoAnimation.Stop();
		yield return new WaitForSeconds(1f);
		
		this.isFlap = false;
		this.enabled = true;
		this.velocity = this.lastVelocity;
		this.takoAnimation.Play("Run");
		EnableInput(true);
	}

	/// <summary>
	/// Flap sets y speed to 1.2; gravity in UpdateMovementFlap brings it back down to -0.5 after
	/// about nine steps.
	/// </summary>
	void Flap() {
		this.flappyAnimation.Play("Flap");
		this.soundManager.PlaySFX(this.flapSFX, CHANNEL_JUMP);
		this.velocity.y = JUMP_SPEED_YAK;
	}

	/// <summary>
	/// While flapping, gravity of 0.2 per step lowers y speed to a floor of -0.5, after which Glide
	/// plays. After a crash, the runner falls until y 6. The ceiling is y 89, and each checkpoint
	/// passed pays 10 coins.
	/// </summary>
	void UpdateMovementFlap() {
		if(this.firstFlap)
			return;

		if(this.flapping) {
			// Once at the floor, Glide plays if Flap is no longer playing.
			if(velocity.y > -FLY_SPEED_Y) {
				velocity.y += -0.2f;
				if(velocity.y < -FLY_SPEED_Y)
					velocity.y = -FLY_SPEED_Y;
			}
			else if(!this.flappyAnimation.IsPlaying("Glide"))
				this.flappyAnimation.Play("Glide");

			Vector3 m = this.velocity;
			m.x = 0f;

			// Lateral velocity is dropped.
			this.runnerController.Move(m);

			// Falling below y 54 ends the game with the fall sound.
			if(runnerTransform.position.y < 54f) {
				soundManager.PlaySFX(fallMiniGameSFX, CHANNEL_JUMP);
				this.ExitFlap();
			}
		}
		else if(runnerTransform.position.y > 6f) {
			// Crashed fall: gravity without a floor until y 6.
			velocity.y += -0.2f;

			Vector3 m = this.velocity;
			m.x = 0f;
			this.runnerController.Move(m);
		}

		// The ceiling clamps position, not speed.
		if(runnerTransform.position.y > 89f) {
			Vector3 p = runnerTransform.position;
			p.y = 89f;
			runnerTransform.position = p;
		}

		float z = runnerTransform.position.z;
		// Moving toward negative z, passing the checkpoint pays 10 coins (20 with coin x2) and
		// moves it 20 units further.
		if(z < this.zCheckpoint) {
			zCheckpoint = zCheckpoint - 20f;
			Singleton<SoundManager>.Instance.PlaySFX(CoinController.CoinSFX, 1);
			ShowPlusObject(plus10Object);
			AddCoin(10);
		}
	}

	/// <summary>
	/// Shows the popup at its default spot for 0.8 seconds.
	/// </summary>
	void ShowPlusObject(GameObject plusObject) {
		StartCoroutine(CShowPlusObject(
			plusObject, this.defaultPlusPos, 0.8f));
	}

	/// <summary>
	/// Restarting while a popup is showing moves it to the new position and resets the shared
	/// timer, which extends its life instead of starting another loop.
	/// </summary>
	IEnumerator CShowPlusObject(GameObject plusObject, Vector3 pos, float dur) {
		plusObject.transform.position = pos;
		plusTime = 0;
		plusDur = dur;
		// The already-running coroutine keeps counting with the reset timer.
		if(plusObject.activeSelf)
			yield break;
		plusObject.SetActive(true);

		while(this.plusTime < this.plusDur) {
			yield return null;
			this.plusTime += Time.deltaTime;
		}

	   plusObject.SetActive(false);
	}

	/// <summary>
	/// Ends the glide on contact: stops motion, plays Fall Back and the crash sound, stops the map,
	/// and exits after one second.
	/// </summary>
	void StopFlapMode() {
		this.flapping = false;
		this.velocity.y = 0;
		this.velocity.z = 0;
		this.runnerAnimation.Play("Fall Back");
		this.flappyAnimation.Stop ();
		this.soundManager.PlaySFX(this.crashSFX, CHANNEL_JUMP);
		MapManager.Instance.StopFlapMap();

		StartCoroutine(StartStopFlap());
	}

	/// <summary>
	/// After 0.5 seconds the fall sound plays if the runner is below y 54, then after another 0.5
	/// seconds ExitFlap runs.
	/// </summary>
	IEnumerator StartStopFlap() {
		yield return new WaitForSeconds(0.5f);
		if(this.runnerTransform.position.y < 54f)
			this.soundManager.PlaySFX(this.fallMiniGameSFX, CHANNEL_JUMP);
		yield return new WaitForSeconds(0.5f);
		ExitFlap();
	}

	public bool Flapping {
		get {
			return this.flapping;
		}
	}

	#endregion

	#region JJD
	/// <summary>
	/// Enters JJD from running, or first leaves a flight landing, then saves position and speed for
	/// the return.
	/// </summary>
	public void EnterJJD() {
		if(this.isStop)
			return;

		if(this.isLanding) {	// from flying tako landing
			this.isLanding = false;
			this.takoTransform.position = this.runnerTransform.position;
			this.runnerTransform = this.takoTransform;
			this.runnerController = this.takoController;
			this.runnerAnimation = this.takoAnimation;
			this.superTakoTransform.gameObject.SetActive(false);
			this.SetRenderer(this.takoRenderer, true);
			this.staffs[(int)staff].SetActive(true);
			this.gameManager.SetState(GameEnum.GameState.NORMAL);
		}
		lastPos = this.runnerTransform.position;
		this.UpdateLastVelocity();
		StartCoroutine(this.PreJJD());
		this.ShowBarrierFX(false);
	}


	/// <summary>
	/// Fades to white, disables MapManager and swaps the camera controller for CameraJJD, and
	/// places the runner at the JJD start by the saved z. Control then passes to the JJDTako
	/// component; this component stays disabled for the whole mini game.
	/// </summary>
	IEnumerator PreJJD() {
		this.isPreJJD = true;
		this.enabled = false;
		this.velocity = Vector3.zero;
		this.takoAnimation.Stop();
		
		float halfDelay = 1f;
		FadeManager.Instance.StartFade(true, Color.white, halfDelay);
		yield return new WaitForSeconds(halfDelay + 0.1f);
		
		// Init JJD runner position
		Singleton<MapManager>.Instance.enabled = false;
		// JJD start point beside the saved z.
		Vector3 jjdPos = new Vector3(-27f, 6.7999997f, this.lastPos.z);
		this.runnerTransform.position = jjdPos;
		
		this.doubleJump = this.isJump = this.isSliding = this.isFlying = this.isLanding = false;
		
		BurnableBehaviour.SetEnableSFX(false);
		
		var jjdManager = Singleton<JJDManager>.Instance;
		jjdManager.LoadJJD(this.lastPos.z);

		var cam = Singleton<CameraController>.Instance;
		// CameraJJD takes over from the regular camera controller for the mini game.
		cam.enabled = false;
		var camJJD = cam.GetComponent<CameraJJD>();
		camJJD.enabled = true;
		camJJD.Reset(jjdPos);
		
		var gm = GameManager.Instance;
		gm.SetState(GameEnum.GameState.JJD);
		
		this.EnableInput(false);
		
		yield return new WaitForSeconds(0.2f);
		
		// Disabled again so this component's movement does not fight JJDTako.
		this.enabled = false;
		this.isPreJJD = false;
		this.isJJD = true;
		
		// The tako turns to the camera for the JJD Idle clip during the fade.
		var jtako = this.GetComponent<JJDTako>();
		jtako.LookToCamera();
		this.runnerAnimation.Play("JJD Idle");

		FadeManager.Instance.StartFade(false, Color.white, 2f);
		yield return new WaitForSeconds(2f);
		
		// Event handlers are attached before StartJJD, so no jump or end is missed.
		JJDManager.JJDPlayer = jtako;
		jjdManager.OnJJDJump += OnJJDJump;
		jjdManager.OnJJDEnd += OnJJDEnd;
		jtako.enabled = true;
		yield return new WaitForSeconds(0.2f);
		jjdManager.StartJJD();
	}


	/// <summary>
	/// Each JJD jump pays 10 coins with the coin sound and popup.
	/// </summary>
	void OnJJDJump() {
		Singleton<SoundManager>.Instance.PlaySFX(CoinController.CoinSFX, 1);
		ShowPlusObject(plus10Object);
		AddCoin(10);
	}


	/// <summary>
	/// The JJD end event leaves the mini game.
	/// </summary>
	void OnJJDEnd() {
		this.ExitJJD();
	}


	/// <summary>
	/// Runs at most once per entry because of the isJJD check. It unsubscribes from JJDManager,
	/// restores the regular perspective camera and MapManager, destroys the JJD instance and puts
	/// the tako back at lastPos. Input returns after ExitJJDCoroutine's one-second pause.
	/// </summary>
	void ExitJJD() {
		if(!this.isJJD)
			return;
		
		var jjd = Singleton<JJDManager>.Instance;
		jjd.OnJJDJump -= OnJJDJump;
		jjd.OnJJDEnd -= OnJJDEnd;
		this.isJJD = false;
		var jtako = this.GetComponent<JJDTako>();
		jtako.enabled = false;
		this.enabled = true;
		this.runnerTransform.position = this.lastPos;		
		this.runnerTransform.rotation = Quaternion.identity;
		this.velocity = Vector3.zero;
		
		FadeManager.Instance.StartFade(false, Color.white, 1f);

		// Orthographic is switched off, since CameraJJD may have changed it.
		var cam = Singleton<CameraController>.Instance;
		cam.GetComponent<CameraJJD>().enabled = false;
		cam.camera.orthographic = false;
		cam.enabled = true;
		
		var gm = GameManager.Instance;
		gm.SetState(GameEnum.GameState.NORMAL);

		Singleton<MapManager>.Instance.enabled = true;
		Singleton<JJDManager>.Instance.DestroyInstance();
		
		BurnableBehaviour.SetEnableSFX(true);
		
		this.takoController.center = DEFAULT_CENTER;
		this.takoController.radius = DEFAULT_RADIUS;
		this.takoController.height = DEFAULT_HEIGHT;
		
		StartCoroutine(this.ExitJJDCoroutine());
		
		if(this.BarrierCount > 0)
			this.ShowBarrierFX(true);
	}


	/// <summary>
	/// Shows the Default clip with the normal face for a second, then restores speed, Run and
	/// input.
	/// </summary>
	IEnumerator ExitJJDCoroutine() {
		this.enabled = false;
		SetTakoFace (FACE_NORMAL);
		this.takoAnimation.Play("Default");
		yield return new WaitForSeconds(1f);
		
		this.enabled = true;
		this.velocity = this.lastVelocity;
		this.takoAnimation.Play("Run");
		EnableInput(true);
	}

	/// <summary>
	/// Records the next world; the ground switch happens on contact in OnControllerColliderHit.
	/// </summary>
	void OnWorldChanged(GameEnum.GameWorld prevWorld, GameEnum.GameWorld nextWorld) {
		newWorld = nextWorld;
		this.checkGround = true;
	}


	/// <summary>
	/// While on candy ground, it waits out each burn; once a burn ends with speed below
	/// preCandySpeedZ, it reopens input and runs CRestoreSpeed. After leaving candy, a final
	/// restore starts if the runner is still slow.
	/// </summary>
	IEnumerator CCheckCandy() {
		while(isCandyGround) {
			// Waits while a burn is active.
			while(isCandyGround && BurnableBehaviour.IsBurnt)	// stop while burn is on
				yield return null;
			// Input may have been closed by the slowdown stop path, so it is reopened before
			// recovering.
			if(isCandyGround && velocity.z < preCandySpeedZ) {
				if(!this.allowChangeLane)
					EnableInput(true);
				yield return StartCoroutine(CRestoreSpeed());
			}
			// Waits for the next burn before checking again.
			while(isCandyGround && !BurnableBehaviour.IsBurnt)	// wait than burn stopped
				yield return null;
		}
		// The final restore runs without waiting, after the runner has left candy ground.
		if(velocity.z < preCandySpeedZ)
			StartCoroutine(CRestoreSpeed());
	}


	/// <summary>
	/// Only one restore runs at a time. It resets lateral and jump speed and records the target in
	/// lastVelocity, then over two seconds lerps z toward preCandySpeedZ with a growing factor. A
	/// stop or mode change aborts the lerp; in the valentine world only the Run clip speed is set.
	/// </summary>
	IEnumerator CRestoreSpeed() {
		if(restoringSpeed)
			yield break;

		// Lateral and jump speed lost to negative Accelerate calls are restored at once.
		this.velocity.x = NORMAL_VELOCITY.x;
		this.jumpSpeed = JUMP_SPEED_NORMAL;
		this.lastVelocity.z = this.preCandySpeedZ;

		// In valentine the cupid flow controls speed, so only the clip speed is matched.
		if(this.newWorld == GameEnum.GameWorld.Valentine) {
			this.takoAnimation["Run"].speed = ANIM_RUN_SPEED *
				(this.preCandySpeedZ / NORMAL_VELOCITY.z);
			yield break;
		}

		// UpdateLastVelocity checks this flag and completes the restore instantly if a mode starts
		// mid-restore.
		this.restoringSpeed = true;
		
		if(!this.isStop)
			this.takoAnimation.Play("Run");
		Debug.LogError("Restore speed? " + !isStop);
		float time = 2.0f;
		float mod = 1f / time;
		float elapsedTime = 0f;

		// Any stop, suit change, yak ride, pre tako jump, flappy or pre JJD ends the lerp, as does
		// UpdateLastVelocity clearing restoringSpeed.
		while(!this.isStop && !this.isChangeSuit && !this.isYakRide &&
			!this.isPreTakoJump && !isFlap && !isPreJJD && this.restoringSpeed && elapsedTime < time) {
			elapsedTime += Time.deltaTime;
			float r = elapsedTime * mod;
			// Lerping from the current value with r rising to 1 reaches the target by two seconds;
			// at 1 second r is 0.5.
			this.velocity.z = Mathf.Lerp(this.velocity.z, this.preCandySpeedZ, r);
			this.takoAnimation["Run"].speed = ANIM_RUN_SPEED *
				(this.velocity.z / NORMAL_VELOCITY.z);
			yield return null;
		}
		
		this.velocity.x = NORMAL_VELOCITY.x;
		this.jumpSpeed = JUMP_SPEED_NORMAL;
		this.restoringSpeed = false;
	}


	/// <summary>
	/// Counts the fade-in as part of tako jump.
	/// </summary>
	public bool IsTakoJump {
		get {
			return this.isPreTakoJump || this.isTakoJump;
		}
	}

	public bool IsFlappy {
		get {
			return this.isFlap;
		}
	}

	public bool IsJJD {
		get {
			return this.isPreJJD || this.isJJD;
		}
	}
	#endregion

	/// <summary>
	/// Adds 0.2 directly, without Accelerate's mode checks or its 0.9 cap.
	/// </summary>
	internal void BoostSuperSpeed() {
		this.velocity.z += 0.2f;
	}


	/// <summary>
	/// Crossfades to the chest idle, or queues it after the current clip.
	/// </summary>
	void Idle(bool queued = false) {
		if(queued)
			this.takoAnimation.CrossFadeQueued(idleAnim);
		else
			this.takoAnimation.CrossFade(idleAnim);
	}

	/// <summary>
	/// Turning waiting off ends CWaitOnMainMenu's loop at its next check.
	/// </summary>
	public void WaitOnMainMenu(bool wait) {
		if(wait) {
			this.takoTransform.eulerAngles = MAIN_MENU_EULER;
			this.takoFaceMat.mainTexture = this.takoFaceTex[FACE_NORMAL];
			this.waitOnMainMenu = true;
			StartCoroutine(this.CWaitOnMainMenu());
		}
		else
			this.waitOnMainMenu = false;
	}


	/// <summary>
	/// Idles, waits 2 to 5 seconds, then repeatedly waits for the idle clip, crossfades to a random
	/// confuse clip and queues idle again. Each cycle waits the clip length plus 2 to 4 seconds.
	/// </summary>
	IEnumerator CWaitOnMainMenu() {
		if(!this.waitOnMainMenu)
			yield break;

		Idle();
		// The integer Range excludes its maximum, so the wait is 2, 3, 4 or 5 seconds.
		yield return new WaitForSeconds(UnityEngine.Random.Range(2, 6));		
		while(this.waitOnMainMenu) {
			while(!this.takoAnimation.IsPlaying(idleAnim))
				yield return null;
			// Picks one of the three confuse clips.
			int idx = UnityEngine.Random.Range(0, this.oneShotIdleAnimations.Length);
			string anim = this.oneShotIdleAnimations[idx];
			this.takoAnimation.CrossFade(anim);
			Idle(true);
			// Waiting past the clip length leaves the queued idle playing before the next pick.
			float delay = this.takoAnimation[anim].length + UnityEngine.Random.Range(2, 5);
			yield return new WaitForSeconds(delay);
		}
	}



	// Costume
	void ShowSantaHat(bool show) {
		if(show) {
			// On first use, the hat is instantiated under the head bone with the prefab's local
			// transform, and takoRenderer is refreshed so hiding the tako also hides the hat.
			// Showing it hides the other two hats.
			if(santaHatObject == null) {
				GameObject go = Resources.Load<GameObject>("Prefabs/Costume/SantaHat");
				this.santaHatObject = (GameObject)Instantiate(go);
				Transform t = go.transform, instT = this.santaHatObject.transform;

				instT.parent = this.takoHeadTransform;
				instT.localPosition = t.localPosition;
				instT.localRotation = t.localRotation;
				instT.localScale = t.localScale;

				// The renderer list is rebuilt only when a hat is first created.
				this.takoRenderer = this.GetComponentsInChildren<Renderer>();

			}
			else if(!santaHatObject.activeSelf)
				santaHatObject.SetActive(true);

			if(this.newYearHatObject != null && this.newYearHatObject.activeSelf)
				this.newYearHatObject.SetActive(false);
			if(this.bdayHatObject != null && bdayHatObject.activeSelf)
				this.bdayHatObject.SetActive(false);
		}
		else if(santaHatObject != null && santaHatObject.activeSelf)
			santaHatObject.SetActive(false);
	}

	/// <summary>
	/// New year hat, handled the same way as the santa hat.
	/// </summary>
	void ShowNewYearHat(bool show) {
		if(show) {
			if(newYearHatObject == null) {
				GameObject go = Resources.Load<GameObject>("Prefabs/Costume/NewYearHat");
				this.newYearHatObject = (GameObject)Instantiate(go);
				Transform t = go.transform, instT = this.newYearHatObject.transform;
				
				instT.parent = this.takoHeadTransform;
				instT.localPosition = t.localPosition;
				instT.localRotation = t.localRotation;
				instT.localScale = t.localScale;
				
				this.takoRenderer = this.GetComponentsInChildren<Renderer>();
			}
			else if(!newYearHatObject.activeSelf)
				newYearHatObject.SetActive(true);

			if(this.bdayHatObject != null && bdayHatObject.activeSelf)
				this.bdayHatObject.SetActive(false);
			if(this.santaHatObject != null && this.santaHatObject.activeSelf)
				this.santaHatObject.SetActive(false);
		}
		else if(this.newYearHatObject != null && this.newYearHatObject.activeSelf)
			this.newYearHatObject.SetActive(false);
	}

	/// <summary>
	/// Birthday hat, handled the same way as the santa hat.
	/// </summary>
	void ShowBirthdayHat(bool show) {
		if(show) {
			if(this.bdayHatObject == null) {
				GameObject go = Resources.Load<GameObject>("Prefabs/Costume/BdayHat");
				this.bdayHatObject = (GameObject)Instantiate(go);
				Transform t = go.transform, instT = this.bdayHatObject.transform;
				
				instT.parent = this.takoHeadTransform;
				instT.localPosition = t.localPosition;
				instT.localRotation = t.localRotation;
				instT.localScale = t.localScale;
				
				this.takoRenderer = this.GetComponentsInChildren<Renderer>();
			}
			else if(!this.bdayHatObject.activeSelf)
				this.bdayHatObject.SetActive(true);

			if(this.newYearHatObject != null && this.newYearHatObject.activeSelf)
				this.newYearHatObject.SetActive(false);
			if(this.santaHatObject != null && this.santaHatObject.activeSelf)
				this.santaHatObject.SetActive(false);
		}
		else if(this.bdayHatObject != null && this.bdayHatObject.activeSelf)
			this.bdayHatObject.SetActive(false);
	}

	/// <summary>
	/// Finds the head bone that hats are parented to; Awake calls this before any hat is shown.
	/// </summary>
	void InitCostume() {
		this.takoHeadTransform = this.takoTransform.Find("ArmaTako")
				.Find("Base").
				Find("Body2").Find("Body1")
				.Find("Neck")
				.Find("Head");
	}

	/// <summary>
	/// NORMAL and IMLEK show no hat, NEW_YEAR and BIRTHDAY show their own hats, and every other
	/// value shows the santa hat.
	/// </summary>
	public void ChangeCostume(GameEnum.CostumeType c) {
		if(c == GameEnum.CostumeType.NORMAL || c == GameEnum.CostumeType.IMLEK) {
			ShowSantaHat(false);
			ShowNewYearHat(false);
			ShowBirthdayHat(false);
		}
		else if(c == GameEnum.CostumeType.NEW_YEAR)
			ShowNewYearHat(true);
		else if(c == GameEnum.CostumeType.BIRTHDAY)
			ShowBirthdayHat(true);
		else
			ShowSantaHat(true);
	}


	public int ArrowHitCount {
		get {
			return this.arrowHitCount;
		}
	}


	/// <summary>
	/// Resets the hit count and starts the entry sequence.
	/// </summary>
	void EnterCupid() {
		this.arrowHitCount = 0;
		StartCoroutine(this.CEnterCupid());
	}


	/// <summary>
	/// Waits for any slide, lane change and flight to finish, then, if still running, stops forward
	/// motion and pops the wings. It then rises from the current height to y 4 while ramping z from
	/// 0 to 1 over one second, loads the cupid map and starts the speed-up.
	/// </summary>
	IEnumerator CEnterCupid() {
		EnableInput(false);

		// Input is closed again after the waits, since ResetState or the landing may have reopened
		// it.
		while(this.isSliding || this.changeLane)
			yield return null;
		
		var dragon = GameManager.Instance.Dragon;
		// Caught is read before waiting because CChangeToTako stops the music in that case; it is
		// restarted below.
		bool caught = dragon.IsCaught;
		while(!this.flyFinished)
			yield return null;

		// A run that ended during the wait does not enter the game.
		if(this.isStop)
			yield break;

		EnableInput(false);

		if(caught)
			this.soundManager.PlayBGM();

		// A faster current speed is saved so CStopCupid and ExitCupid return to it.
		if(this.velocity.z > this.lastVelocity.z)
			UpdateLastVelocity();
		velocity.z = 0;

		yield return new WaitForFixedUpdate();

		Singleton<GUIManager>.Instance.OnEnterCupid();
		this.ShowBarrierFX(false);

		// Enter mini game
		this.staffs[(int)staff].SetActive(false);		
		this.cupid.Enter();
		this.runnerAnimation.Play("Wing Pop");
		// The cupid game flag is set only after the wing pop.
		yield return new WaitForSeconds(runnerAnimation["Wing Pop"].length);
		this.runnerAnimation.CrossFade("Fly Idle");
		this.cupid.Start();
		this.cupidMiniGame = true;
		this.velocity.y = 0;

		// Rise above ground
		float yStart = this.runnerTransform.position.y;
		// Both height and speed ease together over riseDur.
		float elapsedTime = 0f;
		float riseDur = 1f;
		float posMod = 1f / riseDur;
		while(elapsedTime < riseDur) {
			yield return new WaitForFixedUpdate();
			elapsedTime += Time.fixedDeltaTime;
			float r = elapsedTime * posMod;
			var pos = this.runnerTransform.position;
			pos.y = Mathf.Lerp(yStart, CUPID_Y, r);
			this.runnerTransform.position = pos;
			this.velocity.z = Mathf.Lerp(0, CUPID_SPEED, r);
		}
		
		// The map loads once the runner is in the air.
		Singleton<MapManager>.Instance.LoadCupidMap();

		// Finish entering the mini game
		ShowFlyFX(true);
		StartCoroutine(this.CAccelerateCupid());
	}


	/// <summary>
	/// While Cupid is enabled, every two physics steps adds 0.002 to z up to 1.5 and raises the
	/// music pitch by 0.2 while it stays at or under 2. From 1.0, the speed cap takes about 500
	/// steps.
	/// </summary>
	IEnumerator CAccelerateCupid() {
		yield return new WaitForFixedUpdate();
		this.soundManager.BGMPitch = 1f;
		// StopCupid disables Cupid, which ends this loop.
		while(this.cupid.enabled) {
			this.velocity.z += 0.002f;
			if(this.velocity.z > 1.5f)
				this.velocity.z = 1.5f;
			
			// From pitch 1, about five raises reach 2.
			float pitch = this.soundManager.BGMPitch + 0.2f;
			if(pitch <= 2f)
				this.soundManager.BGMPitch = pitch;
			yield return new WaitForFixedUpdate();

			yield return new WaitForFixedUpdate();
		}
	}


	/// <summary>
	/// Disables Cupid, which ends CAccelerateCupid, resets the pitch and starts the descent.
	/// </summary>
	public void StopCupid() {
		this.cupid.enabled = false;
		StartCoroutine(this.CStopCupid());
		this.soundManager.BGMPitch = 1f;
	}


	/// <summary>
	/// Descends to y 0.2 and blends z back to lastVelocity over one second, then gravity resumes
	/// and only lane changes are allowed.
	/// </summary>
	IEnumerator CStopCupid() {
		// Descend to ground
		float yStart = this.runnerTransform.position.y;
		// Speed blends from the value at the moment of stopping.
		var vzStart = this.velocity.z;
		float elapsedTime = 0f;
		float riseDur = 1f;
		float posMod = 1f / riseDur;
		while(elapsedTime < riseDur) {
			yield return new WaitForFixedUpdate();
			elapsedTime += Time.fixedDeltaTime;
			float r = elapsedTime * posMod;
			var pos = this.runnerTransform.position;
			pos.y = Mathf.Lerp(yStart, 0.2f, r);
			this.runnerTransform.position = pos;
			this.velocity.z = Mathf.Lerp(vzStart, lastVelocity.z, r);
		}

		// Restores the grounding push; the cupid flag stays set until ExitCupid.
		this.velocity.y = -0.1f;
		ShowFlyFX(false);
		this.TutorialChangeLane();
	}


	/// <summary>
	/// Leaves the cupid game: restores the staff and GUI, caps the pitch at 1, returns to
	/// lastVelocity, shows the shield if charges remain and reopens input.
	/// </summary>
	void ExitCupid() {
		this.cupid.Exit();
		this.cupidMiniGame = false;
		this.staffs[(int)staff].SetActive(true);
		Singleton<GUIManager>.Instance.OnExitCupid();
		if(this.soundManager.BGMPitch > 1f)
			this.soundManager.BGMPitch = 1f;
		// Speed jumps straight to the saved value.
		this.velocity.z = this.lastVelocity.z;
		if(this.BarrierCount > 0)
			this.ShowBarrierFX(true);
		EnableInput(true);
	}


	/// <summary>
	/// Each arrow hit pays 10 coins, shows the popup at the heart's viewport position for one
	/// second, plays the hit sound and heart particles, and counts the hit.
	/// </summary>
	void OnArrowHit(Transform other) {
		AddCoin(10);

		// Viewport coordinates are passed as the popup's position.
		Vector3 viewPortP = Camera.main.WorldToViewportPoint(other.position);
		StartCoroutine(this.CShowPlusObject(this.plus10Object, viewPortP, 1f));

		if(this.heartShotSFX == null)
			this.heartShotSFX = SoundManager.LoadSFX("hit hati");
		this.soundManager.PlaySFX(this.heartShotSFX, 0);

		OnHeartHit(other);

		this.arrowHitCount++;
	}


	/// <summary>
	/// Both arrow hits and bumped hearts use the same particle effect.
	/// </summary>
	void OnHeartHit(Transform heartTransform) {
		ShowHeartParticle(heartTransform.position);
	}


	/// <summary>
	/// One heart effect is created on first use and reused; a new hit stops the previous playback
	/// and restarts it at the new spot.
	/// </summary>
	void ShowHeartParticle(Vector3 pos) {
		if(this.heartFX == null) {
			var go = (GameObject)Instantiate(Resources.Load("Prefabs/Valentine/HeartFX"));
			this.heartFXTransform = go.transform;
			this.heartFX = go.particleSystem;
		}
		
		if(this.heartFX.isPlaying)
			this.heartFX.Stop();

		// Stopping the previous coroutine keeps it from deactivating the effect during the new
		// playback.
		if(this.playRoutine != null)
			StopCoroutine(this.playRoutine);
		this.playRoutine = CShowHeartParticle(pos);
		StartCoroutine(this.playRoutine);
	}


	/// <summary>
	/// Moves the effect, plays it, and deactivates it once it finishes.
	/// </summary>
	IEnumerator CShowHeartParticle(Vector3 pos) {
		GameObject heartParticleObj = this.heartFXTransform.gameObject;
		if(!heartParticleObj.activeSelf)
			heartParticleObj.SetActive(true);
		
		this.heartFXTransform.position = pos;
		this.heartFX.Play();
		
		// Waits for the system to stop playing before clearing the handle.
		while(this.heartFX.isPlaying)
			yield return null;
		
		this.playRoutine = null;
		heartParticleObj.SetActive(false);
	}


	/// <summary>
	/// The overlay is created on first show and stretched to the screen. Hiding without fading
	/// deactivates it at once, and CHideShowFX then only sets alpha to 0 for the next show.
	/// </summary>
	void ShowFlyFX(bool flag, bool fading = true) {
		if(this.flyFX == null && flag) {
			this.flyFX = (GameObject)Instantiate(Resources.Load("Prefabs/FlyFX"));
			this.flyFXTexture = flyFX.guiTexture;
			// pixelInset is centred on the object's position and sized to the full screen.
			Rect r = this.flyFXTexture.pixelInset;
			r.width = Screen.width;
			r.height = Screen.height;
			r.x = -r.width / 2f;
			r.y = -r.height / 2f;
			this.flyFXTexture.pixelInset = r;
		}

		if(flag)
			StartCoroutine(this.CShowFlyFX());
		else if(this.flyFX != null) {
			// Without fading, the overlay is deactivated before the fade coroutine runs.
			if(!fading)
				this.flyFX.SetActive(false);
			StartCoroutine(this.CHideShowFX());
		}
	}


	/// <summary>
	/// Pulses the alpha between 0.5 and 0.2 every 0.3 seconds while the overlay is active, starting
	/// from its current alpha.
	/// </summary>
	IEnumerator CShowFlyFX() {
		if(!this.flyFX.activeSelf)
			this.flyFX.SetActive(true);
		float dur = 0.3f;
		var mod = 1f / dur;
		bool fadeIn = false;
		Color c = this.flyFXTexture.color;
		// The loop ends when the overlay is deactivated by CHideShowFX or an immediate hide.
		while(this.flyFX.activeSelf) {
			fadeIn = !fadeIn;

			float fromAlpha = c.a;
			// The targets alternate, starting with the brighter one.
			float targetAlpha = fadeIn ? 0.5f : 0.2f;
			float elapsedTime = 0f;
			
			while(elapsedTime < dur && this.flyFX.activeSelf) {
				yield return new WaitForFixedUpdate();
				elapsedTime += Time.fixedDeltaTime;
				float r = elapsedTime * mod;
				c.a = Mathf.Lerp(fromAlpha, targetAlpha, r);
				this.flyFXTexture.color = c;
			}
		}
	}


	/// <summary>
	/// Fades alpha to 0 over 0.5 seconds and then deactivates the overlay, which also ends
	/// CShowFlyFX's loop.
	/// </summary>
	IEnumerator CHideShowFX() {
		float dur = 0.5f;
		var mod = 1f / dur;
		Color c = this.flyFXTexture.color;
		float fromAlpha = c.a;
		float targetAlpha = 0;
		float elapsedTime = 0f;
		
		while(elapsedTime < dur && this.flyFX.activeSelf) {
			yield return new WaitForFixedUpdate();
			elapsedTime += Time.fixedDeltaTime;
			float r = elapsedTime * mod;
			c.a = Mathf.Lerp(fromAlpha, targetAlpha, r);
			this.flyFXTexture.color = c;
		}
		// If the overlay was already inactive, alpha is still set to 0 so the next show starts
		// from transparent.
		if(this.flyFX.activeSelf)
			this.flyFX.SetActive(false);
		else {
			c.a = targetAlpha;
			this.flyFXTexture.color = c;
		}
	}
}
