/*
 * Drives a preview of the player's dragon and an optional worn accessory. Awake builds the two
 * shared body rigs. Start applies the saved dragon and accessory from PersonalManager and then
 * hides the preview. SetDragon and SetDragonAcc swap them later and play a smoke effect.
 * UpdateDragon picks the current model instance and records its head bone, which UpdateDragonAcc
 * and the static AttachAcc use to parent the accessory. While the object is active, the CIdle
 * coroutine plays random one-shot clips from the list for the current rig, each followed by a
 * queued return to the flying idle.
 */
using UnityEngine;
using System.Collections;

internal class PreviewDragon : MonoBehaviour {
	#region Cache
	private Transform parentTransform;
	private GameObject dragon;
	private Transform dragonTransform;
	private Animation dragonAnimation;

	/// <summary>
	/// dragonModel and dreggModel are one instance each, reused for every DRAGON and every
	/// DRAGON_EGG variant by swapping mesh and material in UpdateDragon; the four OP-type fields
	/// stay null until that type is first shown.
	/// </summary>
	private GameObject dragonModel;
	private GameObject dreggModel;
	private GameObject flamegon;
	private GameObject leafon;
	private GameObject oceon;
	private GameObject thundron;

	/// <summary>
	/// Head bone of the current model; accessories are parented here, so it must be refreshed
	/// before AttachAcc runs.
	/// </summary>
	private Transform headTransform;
	private Transform accTransform;
	private Transform birthdayAccTransform;
	private Transform bunnyAccTransform;

	private GameMainMenu mainMenu;

	private GameEnum.DragonType currType;
	private GameEnum.DragonAccType currAccType;

	private ParticleSystem smokeScreenFX;
	#endregion
	#region Animation
	private string idleAnim = "Fly";
	/// <summary>
	/// Points at one of the two lists below, because the dregg rig has its own, shorter set of clip
	/// names.
	/// </summary>
	private string[] oneShotIdleAnimations;
	private string[] oneShotIdleAnimationsDragon = new string[] { "CostumeMoveMouth", "CostumeMoveLeg", "CostumeMoveHead", "CostumeBackflip", "CostumeSpin" };
	private string[] oneShotIdleAnimationsDregg = new string[] { "CostumeMove", "CostumeBackflip", "CostumeSpin" };
	#endregion
	#region Awake
	private void Awake() {
		parentTransform = transform;

		// Both rigs are created up front, parented with identity local rotation and scale, and
		// left inactive until SetDragon activates one.
		dragonModel = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewDragon"));
		dragonModel.name = "Dragon";
		Transform dragonModelTransform = dragonModel.transform;
		dragonModelTransform.parent = parentTransform;
		dragonModelTransform.localEulerAngles = Vector3.zero;
		dragonModelTransform.localScale = Vector3.one;
		dragonModel.SetActive(false);

		dreggModel = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewDregg"));
		dreggModel.name = "Dregg";
		dragonModelTransform = dreggModel.transform;
		dragonModelTransform.parent = parentTransform;
		dragonModelTransform.localEulerAngles = Vector3.zero;
		dragonModelTransform.localScale = Vector3.one;
		dreggModel.SetActive(false);

		// Defaults to the dragon rig so that dragon and its cached components are set before Start
		// calls UpdateDragon.
		dragon = dragonModel;
		dragonTransform = dragon.GetComponent<Transform>();
		dragonAnimation = dragon.GetComponent<Animation>();

		oneShotIdleAnimations = oneShotIdleAnimationsDragon;
	}
	#endregion
	#region Start
	private void Start() {
		PersonalManager pm = PersonalManager.Instance;

		currType = pm.GetDragonType();
		UpdateDragon(currType);
		currAccType = pm.GetDragonAccType();
		UpdateDragonAcc(currAccType);

		smokeScreenFX = parentTransform.Find("SmokeScreenFX").particleSystem;

		// The preview stays hidden until something activates it; activation triggers OnEnable,
		// which starts the idle loop.
		gameObject.SetActive(false);
	}
	#endregion
	#region UpdateDragon
	private void UpdateDragon(GameEnum.DragonType type) {
		// Relies on enum order: values up to DRAGON3 map to the dragon rig, values up to
		// DRAGON_EGG3 to the dregg rig, and anything above is an OP type with its own prefab.
		const int iLastDragon = (int)GameEnum.DragonType.DRAGON3;
		const int iLastDregg = (int)GameEnum.DragonType.DRAGON_EGG3;

		int iType = (int)type;
		if (iType <= iLastDragon) {
			dragon = dragonModel;
			headTransform = dragon.transform.Find("ArmaDragon/Base/Body2/Body1/Neck/Head");
			oneShotIdleAnimations = oneShotIdleAnimationsDragon;
		} else if (iType <= iLastDregg) {
			dragon = dreggModel;
			headTransform = dragon.transform.Find("ArmaDregg/Base/Body2/Body1");
			oneShotIdleAnimations = oneShotIdleAnimationsDregg;
		} else {
			// OP prefabs are instantiated only on first use and kept for later switches; any type
			// past DRAGON_OP2 falls to the final branch.
			if (type == GameEnum.DragonType.DRAGON_OP0) {
				if (flamegon == null) {
					flamegon = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewFlamegon"));
				}
				dragon = flamegon;
				headTransform = dragon.transform.Find("ArmaFlamegon/Base/Body/Neck/Head");
			} else if (type == GameEnum.DragonType.DRAGON_OP1) {
				if (thundron == null) {
					thundron = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewThundron"));
				}
				dragon = thundron;
				headTransform = dragon.transform.Find("ArmaThundron/Base/Body/Neck/Head");
			} else if (type == GameEnum.DragonType.DRAGON_OP2) {
				if (leafon == null) {
					leafon = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewLeafon"));
				}
				dragon = leafon;
				headTransform = dragon.transform.Find("ArmaLeafon/Base/Body2/Body/Neck/Head");
			} else {
				if (oceon == null) {
					oceon = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewOceon"));
				}
				dragon = oceon;
				headTransform = dragon.transform.Find("ArmaOceon/Base/Body3/Body2/Body/Neck/Head");
			}
			oneShotIdleAnimations = oneShotIdleAnimationsDragon;
		}
		dragonTransform = dragon.GetComponent<Transform>();
		dragonAnimation = dragon.GetComponent<Animation>();

		// Only the two shared rigs need reskinning: the child named like the rig (Dragon or Dregg)
		// takes the lobby renderer's mesh and material for this exact type, so DRAGON0 and DRAGON2
		// can look different on one instance.
		if (iType <= iLastDregg) {
			if (mainMenu == null) mainMenu = Singleton<GameMainMenu>.Instance;

			SkinnedMeshRenderer previewDragonSMR = dragonTransform.Find(dragon.name).GetComponent<SkinnedMeshRenderer>();
			SkinnedMeshRenderer lobbyDragonSMR = mainMenu.GetDragonRenderer(type);
			previewDragonSMR.sharedMesh = lobbyDragonSMR.sharedMesh;
			previewDragonSMR.sharedMaterial = lobbyDragonSMR.sharedMaterial;
		}

		// OP instances are created without a parent, so the first time they are attached and given
		// identity local rotation and scale; later switches only reset the position.
		if (dragonTransform.parent != parentTransform) {
			dragonTransform.parent = parentTransform;
			dragonTransform.localEulerAngles = Vector3.zero;
			dragonTransform.localScale = Vector3.one;
		}
		dragonTransform.localPosition = Vector3.zero;
	}
	#endregion
	#region UpdateDragonAcc
	private void UpdateDragonAcc(GameEnum.DragonAccType type) {
		// The previous accessory is moved back under the preview root and hidden, so it no longer
		// follows the old head bone.
		if (accTransform != null) {
			accTransform.parent = parentTransform;
			accTransform.gameObject.SetActive(false);
		}

		if (type != GameEnum.DragonAccType.NONE) {
			if (type == GameEnum.DragonAccType.BIRTHDAY_HAT) {
				if (birthdayAccTransform == null) {
					GameObject birthdayAccGO = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewBdayHat"));
					birthdayAccTransform = birthdayAccGO.transform;
				}
				accTransform = birthdayAccTransform;
			} else {
				if (bunnyAccTransform == null) {
					GameObject bunnyAccGO = (GameObject)Instantiate(Resources.Load("Prefabs/Preview/PreviewBunnyBand"));
					bunnyAccTransform = bunnyAccGO.transform;
				}
				accTransform = bunnyAccTransform;
			}
			// Passes currType because the dragon does not change here, and passes the new
			// accessory type because currAccType is only updated afterwards by SetDragonAcc.
			AttachAcc(currType, type, headTransform, accTransform);
		}
	}
	#endregion
	#region SetDragon
	public bool SetDragon(GameEnum.DragonType type) {
		if (currType != type) {
			dragon.SetActive(false);
			// UpdateDragon must run first so that AttachAcc moves the accessory already worn onto
			// the new head; with currAccType NONE, AttachAcc does nothing.
			UpdateDragon(type);
			AttachAcc(type, currAccType, headTransform, accTransform);
			dragon.SetActive(true);

			// Coroutines cannot be started on an inactive object, so the idle loop is restarted
			// only while the preview is visible; stopping by name matches the string-based starts.
			if (gameObject.activeSelf) {
				StopCoroutine("CIdle");
				StartCoroutine("CIdle");
			}
			smokeScreenFX.Play();
			currType = type;

			return true;
		} else {
			// For the same type nothing is rebuilt and false is returned, but the model is shown
			// again in case it was hidden.
			if (!dragon.activeSelf) {
				dragon.SetActive(true);
			}
		}
		return false;
	}
	#endregion

	public bool SetDragonAcc(GameEnum.DragonAccType type) {
		if (currAccType != type) {
			UpdateDragonAcc(type);
			if (gameObject.activeSelf) {
				StopCoroutine("CIdle");
				StartCoroutine("CIdle");
			}
			smokeScreenFX.Play();
			currAccType = type;
			return true;
		}
		return false;
	}

	#region AttachAcc
	/// <summary>
	/// Places an accessory under a head bone using offsets chosen per dragon family and accessory,
	/// all local to the head. For example, a BIRTHDAY_HAT on DRAGON_EGG1 sits at (-5.5, 0, -1),
	/// rotated (0, 250, 90) and scaled 6. Does nothing for NONE.
	/// </summary>
	public static void AttachAcc(GameEnum.DragonType dragonType, GameEnum.DragonAccType accType, Transform dragonHeadTransform, Transform dragonAccTransform) {
		if (accType != GameEnum.DragonAccType.NONE) {
			Vector3 pos = Vector3.zero;
			Vector3 euler = Vector3.zero;
			Vector3 scale = Vector3.one;
			if (accType == GameEnum.DragonAccType.BIRTHDAY_HAT) {
				if (dragonType >= GameEnum.DragonType.DRAGON0 && dragonType <= GameEnum.DragonType.DRAGON3) {
					pos.Set(-6.3f, 0, -2.5f);
					euler.Set(0, 250, 90);
					scale.Set(6, 6, 6);
				} else if (dragonType >= GameEnum.DragonType.DRAGON_EGG0 && dragonType <= GameEnum.DragonType.DRAGON_EGG3) {
					pos.Set(-5.5f, 0, -1);
					euler.Set(0, 250, 90);
					scale.Set(6, 6, 6);
				} else if (dragonType == GameEnum.DragonType.DRAGON_OP0 || dragonType == GameEnum.DragonType.DRAGON_OP1) {
					pos.Set(-1.45f, 0, 0.0f);
					euler.Set(0, 270, 90);
					scale.Set(1, 1, 1);
				} else if (dragonType == GameEnum.DragonType.DRAGON_OP2) {
					pos.Set(-1.7f, 0, 0.3f);
					euler.Set(0, 270, 90);
					scale.Set(1, 1, 1);
				} else { // for DRAGON_OP3
					pos.Set(-1.6f, 0, 0.3f);
					euler.Set(0, 270, 90);
					scale.Set(1, 1, 1);
				}
			} else {
				// Every accessory other than BIRTHDAY_HAT uses this second table.
				if (dragonType >= GameEnum.DragonType.DRAGON0 && dragonType <= GameEnum.DragonType.DRAGON3) {
					pos.Set(-6.3f, 0, -2);
					euler.Set(0, 325, 90);
					scale.Set(6, 6, 6);
				} else if (dragonType >= GameEnum.DragonType.DRAGON_EGG0 && dragonType <= GameEnum.DragonType.DRAGON_EGG3) {
					pos.Set(-5.5f, 0, -1);
					euler.Set(0, 335, 90);
					scale.Set(6, 6, 6);
				} else if (dragonType == GameEnum.DragonType.DRAGON_OP0) {
					pos.Set(-1.2f, 0, 0.395f);
					euler.Set(0, 0, 90);
					scale.Set(1, 1, 1);
				} else if (dragonType == GameEnum.DragonType.DRAGON_OP1) {
					pos.Set(-1.4f, 0, 0.395f);
					euler.Set(0, 0, 90);
					scale.Set(1, 1, 1);
				} else if (dragonType == GameEnum.DragonType.DRAGON_OP2) {
					pos.Set(-1.75f, 0, 0.395f);
					euler.Set(0, 0, 90);
					scale.Set(1, 1, 1);
				} else { // for DRAGON_OP3
					pos.Set(-1.65f, 0, 0.395f);
					euler.Set(0, 0, 90);
					scale.Set(1, 1, 1);
				}
			}

			// Parenting first makes the local values below relative to the head bone.
			dragonAccTransform.parent = dragonHeadTransform;
			dragonAccTransform.localPosition = pos;
			dragonAccTransform.localRotation = Quaternion.Euler(euler);
			dragonAccTransform.localScale = scale;

			dragonAccTransform.gameObject.SetActive(true);
		}
	}
	#endregion

	private void Idle(bool queued = false) {
		if (queued) {
			dragonAnimation.CrossFadeQueued(idleAnim);
		} else {
			dragonAnimation.CrossFade(idleAnim);
		}
	}

	/// <summary>
	/// Runs each time the preview is activated, including after Start's deactivation, so every
	/// showing begins with a backflip.
	/// </summary>
	private void OnEnable() {
		if (gameObject.activeSelf) {
			StartCoroutine("CIdle");
		}
	}

	#region CIdle
	private IEnumerator CIdle() {
		// Opens with a backflip and queues the fly idle, then waits 2 to 4 whole seconds, since
		// the integer Random.Range excludes its upper bound.
		dragonAnimation.Play("CostumeBackflip");
		Idle(true);
		yield return new WaitForSeconds(Random.Range(2, 5));

		do {
			// Waits until the fly idle is actually playing, so a one-shot never cuts into another
			// one.
			while (!dragonAnimation.IsPlaying(idleAnim)) {
				yield return null;
			}

			int idx = Random.Range(0, oneShotIdleAnimations.Length);
			string anim = oneShotIdleAnimations[idx];
			dragonAnimation.CrossFade(anim);
			Idle(true);
			// Waits for the clip length plus 1 to 5 seconds; the enabled check runs only after
			// this wait.
			float delay = dragonAnimation[anim].length + Random.Range(1, 6);
			yield return new WaitForSeconds(delay);
		} while (enabled);
	}
	#endregion
}
