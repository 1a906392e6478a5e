/*
 * Moves a dragon that flies ahead of the runner and attacks burnable objects. Awake puts it in its
 * menu (cage) pose, which also disables the component, and Start calls Play. Play moves it to the
 * play pose and re-enables it. From then on FixedUpdate holds it 40 units ahead of the runner, or
 * moves it by its own speed in catch mode. Coroutines run alongside: AnimateFly switches between
 * flying and gliding, and one attack routine runs per world. Normal and Ruins fire fireballs at
 * queued burnables, Candy uses a continuous fire breath, and Ruins also fires at the runner. The
 * particle systems, sound and burnable queues are static, so every instance shares them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class DragonController : MonoBehaviour {
	private const float OFFSET_Z = 40f;
	private const float HEIGHT_MAX = 14.5f;
	private const float HEIGHT_MIN = 12f;
	private const int CHANNEL_DRAGON = 7;
	
	public const float CATCH_MODE_SPEED = 0.67f;
	private const float CANDY_DELAY_FIRE = 10f;
	private const float RUINS_DELAY_FIRE = 15f;
	private const float FIREBALL_DELAY = 50f;
	private const float MINI_GAME_FIRE_DELAY = 50f;
		
	private readonly static Vector3 MAIN_MENU_POS = new Vector3(2f, 0.7f, 17f);
	private readonly static Vector3 MAIN_MENU_EULER = new Vector3(0f, 346f, 0f);
	internal readonly static Vector3 PLAY_POS = new Vector3(0f, 14f, 28f);
	private readonly static Vector3 PLAY_EULER = new Vector3(0f, 0f, 0f);
	private readonly static Vector3 MAIN_MENU_SCALE = new Vector3(0.2f, 0.2f, 0.2f);
	internal readonly static Vector3 PLAY_SCALE = Vector3.one;
	private readonly static Vector3 MIN_FLY_SCALE = new Vector3(0.4f, 0.4f, 0.4f);
	/// <summary>
	/// 1 - 0.4 = 0.6, the range of scale that catch mode spans as the distance goes from 0 to
	/// OFFSET_Z.
	/// </summary>
	private readonly static float DeltaScale = PLAY_SCALE.x - MIN_FLY_SCALE.x;

	public static GameEnum.DragonAccType AccType { get; private set; }
	public static void OnDragonAccChanged(GameEnum.DragonAccType type) {
		AccType = type;
	}	
	
	//Unity
	Transform dragonTransform;
	Animation dragonAnimation;
	Collider dragonCollider;
	
	//Game Manager
	RunnerController runner;
	Transform runnerTransform;
	bool allowGlide;
	float heightMax;
	float heightMin;
	float vy;
	GameEnum.GameState mode;
	bool cageMode;
	
	//Fire Breath
	private static Transform fireBreathTransform;
	private static ParticleSystem fireBreath;
	private static Vector3 fireBreathPos;
	private static Vector3 fireBreathEuler;
	private static Vector3 fireBreathScale;
	
	//Fireball
	private static Transform fireballTransform;
	private static ParticleSystem fireball;
	private static DragonFireball fireballController;
	
	private static SoundManager soundManager;
	private static AudioClip spitFireSFX;
	
	private GameEnum.GameWorld world;
	/// <summary>
	/// Burnables waiting until the dragon comes within range. CheckBurnable moves them to
	/// toBurnList, and CSpitFire takes them from there.
	/// </summary>
	private static LinkedList<BurnableBehaviour> burnableList = new LinkedList<BurnableBehaviour>();
	private static LinkedList<BurnableBehaviour> toBurnList = new LinkedList<BurnableBehaviour>();
	
	private bool caught;
	private bool catchMode;
	private bool inCatchMode;
	private float catchModeSpeed;
	private bool catchModeFlyDown;
	private bool flyStarted;
	private bool paused;
	private bool spittingFire;
	
	private Vector3 toEulerAngles;
	private float toEulerTime;
	private float toEulerMod;
	private bool toEuler;
	private bool toPriority;
	
	private bool mainSpitFire;
	
	private void Awake() {
		dragonTransform = GetComponent<Transform>();
		dragonAnimation = GetComponent<Animation>();
		dragonCollider = GetComponent<Collider>();
		
		// The effects are created only for the first instance. Later instances reuse the static
		// objects and re-parent them to themselves in Play.
		if(fireball == null) {
			GameObject fireBreathObj = (GameObject)Instantiate(Resources.Load("Prefabs/FireBreath"));
			fireBreathTransform = fireBreathObj.transform;
			fireBreath = fireBreathObj.particleSystem;
			fireBreathPos = new Vector3(0f, 1f, 0f);
			fireBreathEuler = new Vector3(60f, 0f, 0f);
			
			GameObject fireballObj = (GameObject)Instantiate(Resources.Load("Prefabs/Fireball"));
			fireballTransform = fireballObj.transform;
			fireball = fireballObj.particleSystem;
			fireballController = fireballObj.GetComponent<DragonFireball>();
			
			soundManager = Singleton<SoundManager>.Instance;
			spitFireSFX = SoundManager.LoadSFX("Spit Fire");
		}
		
		heightMax = HEIGHT_MAX;
		heightMin = HEIGHT_MIN;
		
		// CageMode disables the component. It is turned back on by the IsCaught setter when Start
		// calls Play.
		CageMode();
	}
	
	private void SetFireParticleParent(Transform parent) {
		Transform trans = fireBreathTransform;
		trans.parent = parent;
		trans.localPosition = fireBreathPos;
		// The breath's world rotation is set after parenting, so it always starts tilted 60
		// degrees on x, whatever the dragon's facing.
		trans.eulerAngles = fireBreathEuler;
		trans.localScale = Vector3.one;
		
		trans = fireballTransform;
		trans.parent = parent;
		trans.localPosition = new Vector3(0f, 1f, 0f);
		trans.localRotation = Quaternion.identity;
	}
	
	private void ResetFireParticle() {
		if(fireBreath.isPlaying) {
			fireBreath.Stop();
			fireBreath.Clear();
		}
		
		fireBreathTransform.parent = null;
		fireballTransform.parent = null;
	}
	
	private void Start() {
		GameManager.AddModeChangeListener(OnModeChange);
		runner = GameManager.Runner;
		runnerTransform = runner.RunnerTransform;
		vy = 0f;
		
		Play();
	}
	
	public void CageMode() {
		// Clearing the caught state re-enables the component through the setter, so the component
		// is disabled only after this.
		if(caught) {
			IsCaught = false;
			dragonTransform.parent = null;
		}
		enabled = false;
		cageMode = true;
		
		dragonTransform.position = MAIN_MENU_POS;
		dragonTransform.eulerAngles = MAIN_MENU_EULER;
		dragonTransform.localScale = MAIN_MENU_SCALE;
		dragonAnimation.Play("Fly");
		
		burnableList.Clear();
		toBurnList.Clear();
		spittingFire = false;
		toEuler = false;
		catchMode = false;
		
		heightMax = HEIGHT_MAX;
		heightMin = HEIGHT_MIN;
		
		ResetFireParticle();
		
		world = Singleton<MapManager>.Instance.World;
		MapManager.OnWorldChanged -= OnWorldChanged;
	}
	
	private void OnWorldChanged(GameEnum.GameWorld prevWorld, GameEnum.GameWorld newWorld) {
		// A pending wait for an earlier world change is cancelled so that only the latest world is
		// applied. The string form is what allows it to be stopped by name.
		StopCoroutine("CWaitSetWorld");
		StartCoroutine("CWaitSetWorld", newWorld);
	}
	
	private void ResetTransform() {
		dragonTransform.position = PLAY_POS;
		dragonTransform.eulerAngles = PLAY_EULER;
		dragonTransform.localScale = PLAY_SCALE;
	}
	
	public void Play() {
		cageMode = false;
		burnableList.Clear();
		toBurnList.Clear();
		spittingFire = false;
		toEuler = false;
		catchMode = false;
		// Setting this through the setter re-enables the collider and the component, which
		// restarts FixedUpdate.
		IsCaught = false;
		
		heightMax = HEIGHT_MAX;
		heightMin = HEIGHT_MIN;
		
		ResetTransform();
		
		paused = false;
		
		StartCoroutine(AnimateFly());
		SetFireParticleParent(dragonTransform);
		
		world = Singleton<MapManager>.Instance.World;
		// Removing the handler before adding it keeps repeated Play calls from subscribing twice.
		MapManager.OnWorldChanged -= OnWorldChanged;
		MapManager.OnWorldChanged += OnWorldChanged;
		// mainSpitFire stays true while a world routine is alive and is cleared only in OnDisable,
		// so this avoids starting a second routine.
		if(!mainSpitFire) {
			StartSpitFire();
		}
	}
	
	#region Caught
	public bool IsCaught {
		get { return caught; }
		private set {
			caught = value;
			// Disabling the component also triggers OnDisable, which stops every coroutine of this
			// component, including the attack routine and AnimateFly.
			dragonCollider.enabled = !caught;
			enabled = !caught;
			
			if(caught) {
				toEuler = false;
				dragonTransform.localScale = MIN_FLY_SCALE;
			}
		}
	}
	
	public void Escape() {
		IsCaught = false;
	}
	#endregion
	
	#region Catch Mode
	public void EnterCatchMode() {
		catchMode = true;
		IsCaught = false;
		catchModeFlyDown = false;
		heightMax = 19.3f;
		catchModeSpeed = CATCH_MODE_SPEED;
		inCatchMode = true;
	}
	
	public void ExitCatchMode() {
		// A caught dragon gets heightMin 0, so it can sink with no lower limit other than the
		// ground.
		catchModeFlyDown = !IsCaught; //if not caught then fly down
		if(!catchModeFlyDown) {
			heightMax = HEIGHT_MAX;
			heightMin = 0f;
		}
		catchModeSpeed = 1.35f;
		inCatchMode = false;
	}
	#endregion
	
	private void FixedUpdate() {
		Vector3 pos = dragonTransform.position;
		if(catchMode) {
			// Once the dragon is more than OFFSET_Z ahead of the runner, catch mode ends and the
			// normal height limits and full scale come back.
			if(pos.z - runnerTransform.position.z > OFFSET_Z) {
				catchMode = false;
				heightMax = HEIGHT_MAX;
				heightMin = HEIGHT_MIN;
				
				dragonTransform.localScale = PLAY_SCALE;
			} else {
				float z = pos.z + catchModeSpeed;
				
				// While catch mode is on, the dragon moves forward only if that keeps it within
				// OFFSET_Z. After ExitCatchMode it moves freely until it passes OFFSET_Z, which
				// ends catch mode above.
				if(!inCatchMode) {
					pos.z = z;
				} else if(z - runnerTransform.position.z <= OFFSET_Z) {
					pos.z = z;
				}
				vy = catchModeFlyDown ? -0.2f : 0.2f;
				
				// The scale follows the distance. At 20 units ahead the ratio is 0.5, so the scale
				// is 0.4 + 0.5 * 0.6 = 0.7. At 0 units it is 0.4, and at 40 units it is 1.0.
				float ratio = (pos.z - runnerTransform.position.z)/OFFSET_Z;
				float scale = MIN_FLY_SCALE.x + ratio*DeltaScale;
				dragonTransform.localScale = new Vector3(scale, scale, scale);
			}
		} else {
			float z = runnerTransform.position.z + OFFSET_Z;
			// The z is snapped every step, so it matches the last value only when the runner's z
			// has not changed. Gliding is therefore allowed only while the runner is moving.
			if(Mathf.Approximately(z, pos.z)) {
				allowGlide = false;
				if(!dragonAnimation.IsPlaying("Fly")) {
					dragonAnimation.CrossFade("Fly");
				}
			} else {
				allowGlide = true;
			}
			pos.z = z;
		}
		pos.y += vy;
		
		// vy is added every fixed step and the result is clamped to the current height limits,
		// which catch mode and ExitCatchMode change.
		if(pos.y > heightMax) {
			pos.y = heightMax;
		} else if(pos.y < heightMin) {
			pos.y = heightMin;
		}
		
		dragonTransform.position = pos;
	}
	
	private IEnumerator AnimateFly() {
		// The flag keeps Play from running two copies. OnDisable and the end of the loop clear it.
		if(flyStarted) { yield break; }
		
		bool fly = true;
		float duration = 1f;
		float elapsedTime = 0f;
		flyStarted = true;
		while(!cageMode && mode != GameEnum.GameState.GAME_OVER) {
			if(elapsedTime > duration) {
				if(!caught) {
					if(paused) {
						duration = 1f; 
					} else {
						// The mood changes only while the dragon faces forward. A dragon turned
						// round to attack keeps its current animation.
						if(dragonTransform.eulerAngles.y == 0f) {
							fly = !fly;
							if(!fly && allowGlide) {
								vy = -0.01f;
								duration = Random.Range(2f, 3f);
								dragonAnimation.CrossFade("Glide");
							} else {
								vy = 0.01f;
								// This uses the integer overload, whose maximum is exclusive, so
								// flying lasts 2, 3 or 4 seconds.
								duration = Random.Range(2, 5);
								dragonAnimation.CrossFade("Fly Forward");
							}
						}
					}
				}
				// The timer restarts even when the dragon is caught or paused, so the next change
				// comes one full duration later.
				elapsedTime = 0f;
			}
			yield return new WaitForSeconds(0.2f);
			elapsedTime += 0.2f;
		}
		
		flyStarted = false;
		dragonAnimation.CrossFade("Fly");
	}
	
	public void PauseAnim(bool flag) {
		paused = flag;
		if(flag) {
			dragonAnimation.Stop();
		} else {
			dragonAnimation.Play("Fly");
		}
	}
	
	private void OnModeChange(GameEnum.GameState m) {
		mode = m;
		runnerTransform = runner.RunnerTransform;
	}
	
	private void OnDisable() {
		StopAllCoroutines();
		flyStarted = false;
		mainSpitFire = false;
		MapManager.OnWorldChanged -= OnWorldChanged;
	}
	
	public void AddBurnable(BurnableBehaviour bb) {
		burnableList.AddLast(bb);
	}
	
	private void CheckBurnable() {
		Vector3 pos = dragonTransform.position;
		
		// Burnables closer than 5 units plus ten times the runner's speed are fired at. For
		// example, a dragon at z 100 with speed 0.5 gives a limit of 110.
		float dragonZ = pos.z + (5f + runner.GetSpeed()*CANDY_DELAY_FIRE);
		
		// The queue is rotated exactly once. Nulls are dropped, out-of-range items go back to the
		// end, and in-range items leave it. In-range items go to toBurnList only while IsBurnt
		// holds, and are dropped otherwise.
		for(int i = burnableList.Count; i > 0; --i) {
			BurnableBehaviour bb = burnableList.First.Value;
			burnableList.RemoveFirst();
			
			if(bb != null) {
				if(bb.transform.position.z < dragonZ) {
					if(BurnableBehaviour.IsBurnt) {
						toBurnList.AddLast(bb);
						if(!spittingFire) {
							StartCoroutine(CSpitFire());
						}
					}
				} else {
					burnableList.AddLast(bb);
				}
			}
		}
	}
	
	private IEnumerator CSpitFire() {
		spittingFire = true;
		
		// Waits for any turn in progress, so this routine is not overwritten by a turn that is
		// still running.
		while(toEuler) {
			yield return null;
		}
		
		while(toBurnList.Count > 0) {
			BurnableBehaviour bb = toBurnList.First.Value;
			toBurnList.RemoveFirst();
			
			if(bb != null && BurnableBehaviour.IsBurnt) {
				Vector3 bbPos = bb.transform.position;
				
				if(dragonTransform.eulerAngles.y != 180f) {
					// Waiting for the short 0.1 s turn makes the dragon face backward before
					// aiming, so each shot comes after the turn.
					yield return StartCoroutine(ToEuler(new Vector3(0f, 180f, 0f), 0.1f));
				}

				Vector3 dir = bbPos - dragonTransform.position;
				fireballTransform.forward = dir;
				if(BurnableBehaviour.IsBurnt) {
					string fireAnim;
					if(dir.x == 0f) {
						fireAnim = "Fire Mid";
					} else {
						// A positive x direction plays "Fire Left" and a negative one plays "Fire
						// Right", as set out here.
						fireAnim = dir.x > 0f ? "Fire Left" : "Fire Right";
					}
					dragonAnimation.Play(fireAnim);
					
					fireball.Emit(1);
					bb.StartBurn();
					
					soundManager.PlaySFX(spitFireSFX, CHANNEL_DRAGON);
				}
			}
		}
		if(BurnableBehaviour.IsBurnt) {
			dragonAnimation.CrossFadeQueued("Fly Backward");
		}
		
		spittingFire = false;
		
		if(BurnableBehaviour.IsBurnt){
			// Turns backward again with the slower 0.5 s turn. OnStartBurn(false) later turns it
			// forward with priority.
			ToEulerBurn();
		}
	}
	
	private void ToEulerBurn() {
		if(gameObject.activeSelf) {
			StartCoroutine(ToEuler(new Vector3(0f, 180f, 0f), 0.5f));
		}
	}
	
	public void OnStartBurn(bool burn) {
		if(!caught && !burn && !cageMode && gameObject.activeSelf) {
			StartCoroutine(ToEuler(PLAY_EULER, 0.5f, true));
		}
	}
	
	private IEnumerator ToEuler(Vector3 eulerAngles, float time = 0.5f, bool priority = false) {
		if(eulerAngles.y == 0f) {
			dragonAnimation.CrossFade("Fly Forward");
		} else {
			dragonAnimation.CrossFade("Fly Backward");
		}
		
		// When a turn is already running, this call only retargets it, unless the running turn has
		// priority and this one does not. The running loop picks up the new angles and time on its
		// next frame.
		if(toEuler) {
			if(!toPriority || priority) {
				toPriority = priority;
				toEulerAngles = eulerAngles;
				toEulerTime = time;
				toEulerMod = 1f/time;
			}
			yield break;
		}
		
		toEuler = true;
		toEulerAngles = eulerAngles;
		toEulerTime = time;
		toEulerMod = 1/time;
		
		float elapsedTime = 0f;
		Vector3 currEuler = dragonTransform.eulerAngles;
		// The lerp starts each frame from the angle of the previous frame, not from where the turn
		// began. When the elapsed time reaches time, r reaches 1 and the angle ends exactly on the
		// target. Setting toEuler false elsewhere (CageMode, Play, or being caught) stops the loop
		// early.
		while(toEuler && elapsedTime < toEulerTime) {
			yield return null;
			
			elapsedTime += Time.deltaTime;
			float r = elapsedTime*toEulerMod;
			currEuler = Vector3.Lerp(currEuler, toEulerAngles, r);
			dragonTransform.eulerAngles = currEuler;
		}
		
		toEuler = false;
		toPriority = false;
	}
	
	private void SetWorld(GameEnum.GameWorld w) {
		// A new routine starts only on a real change. The old routine sees world differ and
		// finishes on its own.
		if(world != w) {
			world = w;
	
			StartSpitFire();
		}
	}
	
	private IEnumerator CWaitSetWorld(GameEnum.GameWorld w) {
		if(w == GameEnum.GameWorld.Candy) {
			MapManager mapManager = Singleton<MapManager>.Instance;
			// Switching to Candy waits, checking every 0.5 s, until the map reports that its world
			// change is over.
			while(mapManager.WorldChanged) {
				yield return new WaitForSeconds(0.5f);
			}
		}
		SetWorld(w); 
	}
	
	#region Spit Fire
	public static bool UsingFireBreath {
		get { return fireBreath.isPlaying; }
	}
	
	private IEnumerator CSpitFireNormal() {
		mainSpitFire = true;
		while(world == GameEnum.GameWorld.Normal) {
			yield return new WaitForSeconds(0.1f);
			
			if(!caught) {
				// During any of these runner states the dragon faces forward and does not fire.
				if(runner.IsYakRide || runner.IsTakoJump || runner.IsFlappy || runner.IsJJD) {
					if(dragonTransform.eulerAngles.y != 0f) {
						yield return StartCoroutine(ToEuler(PLAY_EULER));
					}
					if(!dragonAnimation.IsPlaying("Fly Forward")) {
						dragonAnimation.CrossFade("Fly Forward");
					}
				} else if(allowGlide && burnableList.Count > 0) {
					CheckBurnable();
				}
			}
		}
		if(!dragonAnimation.IsPlaying("Fly Forward")) {
			dragonAnimation.CrossFade("Fly Forward");
		}
		
		if(dragonTransform.eulerAngles.y != 0f) {
			yield return StartCoroutine(ToEuler(PLAY_EULER));
		}
	}
	
	private IEnumerator CSpitFireCandy() {
		burnableList.Clear();
		
		mainSpitFire = true;
		spittingFire = true;
		
		while(toEuler) {
			yield return null;
		}
		
		// Delays count ticks of about 0.1 s. A delay of 100 means the dragon must glide for at
		// least 10 s before the breath starts.
		float fireDelay = MINI_GAME_FIRE_DELAY*2;

		
		while(world == GameEnum.GameWorld.Candy) {
			if(!caught) {
				if(runner.IsYakRide || runner.IsTakoJump || runner.IsFlappy || runner.IsJJD) {
					if(!dragonAnimation.IsPlaying("Fly Forward")) {
						dragonAnimation.CrossFade("Fly Forward");
					}
					
					if(dragonTransform.eulerAngles.y != 0f) {
						yield return StartCoroutine(ToEuler(PLAY_EULER));
					}
					
					if(fireBreath.isPlaying) {
						fireBreath.Stop();
						fireBreath.Clear();
					}
					
					// Entering one of these states adds 50 ticks when fewer are left. For example,
					// 20 ticks left becomes 70.
					if(fireDelay < MINI_GAME_FIRE_DELAY) {
						fireDelay += MINI_GAME_FIRE_DELAY;
					}
				} else if(allowGlide) {
					if(BurnableBehaviour.IsBurnt) {
						if(fireDelay > 0f) {
							--fireDelay;
						} else if(!fireBreath.isPlaying) {
							if(dragonTransform.eulerAngles.y != 180f) {
								yield return StartCoroutine(ToEuler(new Vector3(0f, 180f, 0f)));
							}
							if(!dragonAnimation.IsPlaying("Fire Breath")) {
								dragonAnimation.CrossFade("Fire Breath");
							}
							
							// The breath plays continuously until a runner state, an unset IsBurnt
							// or the end of the world stops it.
							fireBreath.Play();
						}
					} else {
						if(fireBreath.isPlaying) {
							fireBreath.Stop();
							fireBreath.Clear();
						}
						if(fireDelay < MINI_GAME_FIRE_DELAY*2) {
							fireDelay = MINI_GAME_FIRE_DELAY*2;
						}
					}
				}
			}
			
			yield return new WaitForSeconds(0.1f);
		}
		
		if(!dragonAnimation.IsPlaying("Fly Forward")) {
			dragonAnimation.CrossFade("Fly Forward");
		}
		
		if(dragonTransform.eulerAngles.y != 0f) {
			yield return StartCoroutine(ToEuler(PLAY_EULER));
		}
		
		if(fireBreath.isPlaying) {
			fireBreath.Stop();
			fireBreath.Clear();
		}
		
		spittingFire = false;
	}
	
	private IEnumerator CSpitFireRuins() {
		mainSpitFire = true;
		while(toEuler) {
			yield return null;
		}
		
		yield return new WaitForSeconds(3f);
		float fireDelay = MINI_GAME_FIRE_DELAY*3;
		while(world == GameEnum.GameWorld.Ruins) {
			if(!caught) {
				if(runner.IsYakRide || runner.IsTakoJump || runner.IsFlappy || runner.IsJJD) {
					if(!dragonAnimation.IsPlaying("Fly Forward")) {
						dragonAnimation.CrossFade("Fly Forward");
					}

					if(dragonTransform.eulerAngles.y != 0f) {
						yield return StartCoroutine(ToEuler(PLAY_EULER));
					}
					
					if(fireDelay < MINI_GAME_FIRE_DELAY) {
						fireDelay += MINI_GAME_FIRE_DELAY;
					}
				} else if(allowGlide) {
					if(burnableList.Count > 0) {
						CheckBurnable();
					} else if(BurnableBehaviour.IsBurnt) {
						if(fireDelay > 0f) {
							--fireDelay;
						} else {
							if(dragonTransform.eulerAngles.y != 180f) {
								yield return StartCoroutine(ToEuler(new Vector3(0f, 180f, 0f)));
							}
							
							spittingFire = true;
							
							Vector3 runnerPos = runner.RunnerPosition;
							//Add Delay to Runner's Position
							runnerPos.z += runner.GetSpeed()*(1f/Time.fixedDeltaTime)*0.8f;
							
							Vector3 dir = runnerPos - dragonTransform.position;
							fireballTransform.forward = dir;
							if(BurnableBehaviour.IsBurnt) {
								if(dir.x > 0f) {
									dragonAnimation.Play("Fire Left");
								} else if(dir.x < 0f) {
									dragonAnimation.Play("Fire Right");
								} else {
									dragonAnimation.Play("Fire Mid");
								}
								dragonAnimation.CrossFadeQueued("Fly Backward");
								fireball.Emit(1);
								// After a shot, the next one waits 50 ticks, about 5 s. When
								// IsBurnt is cleared, the wait goes back to 150.
								fireDelay = MINI_GAME_FIRE_DELAY;
							}
							spittingFire = false;
						}
					} else if(fireDelay < MINI_GAME_FIRE_DELAY*3) {
						fireDelay = MINI_GAME_FIRE_DELAY*3;
					}
				}
			}
			
			yield return new WaitForSeconds(0.1f);
		}
		
		if(!dragonAnimation.IsPlaying("Fly Forward")) {
			dragonAnimation.CrossFade("Fly Forward");
		}
		
		if(dragonTransform.eulerAngles.y != 0f) {
			yield return StartCoroutine(ToEuler(PLAY_EULER));
		}
		
		spittingFire = false;
	}
	
	private void StartSpitFire() {
		if(fireBreath.isPlaying) {
			fireBreath.Stop();
			fireBreath.Clear();
		}
		fireballController.World = world;
		// Worlds without a case start no routine, so the dragon does not attack there.
		switch(world) {
			case GameEnum.GameWorld.Candy:
				StartCoroutine(CSpitFireCandy());
				break;
			case GameEnum.GameWorld.Normal:
				StartCoroutine(CSpitFireNormal());
				break;
			case GameEnum.GameWorld.Ruins:
				StartCoroutine(CSpitFireRuins());
				break;
		}
	}
	#endregion
	
	#region Touch Listener
	private void OnTriggerEnter(Collider c) {		
		if(c.CompareTag("Player")) {
			// Being caught turns off the collider and the component and shrinks the dragon to the
			// minimum flying scale.
			IsCaught = true;
		}
	}
	#endregion
}
