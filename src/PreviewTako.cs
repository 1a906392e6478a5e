/*
 * Drives the character's preview: costume textures and hats, the held staff, face textures with
 * reaction animations, and an entry drop. Awake finds the staff objects on the hand bone and the
 * face material, loads the face textures, applies the saved staff and costume from
 * PersonalManager, and then finds the particle effects. Each reaction crossfades to a clip, sets
 * the matching face and queues the idle clip. ChangeToIdleFace then restores the normal face once
 * idle is playing again. OnEnable starts CIdle, which mixes one-shot and looping idle clips at
 * random intervals while the component is enabled.
 */
using UnityEngine;
using System.Collections;

internal class PreviewTako : MonoBehaviour {
	#region Cache
	private GameObject takoObject;
	private Transform takoTransform;
	private Animation takoAnimation;

	private GameObject[] staffObjects;
	/// <summary>
	/// Index into staffObjects of the one staff shown; it equals the StaffType value.
	/// </summary>
	private int iCurrStaff;

	/// <summary>
	/// These face arrays run parallel to the clip arrays below: face i goes with clip i of the
	/// matching list.
	/// </summary>
	private Texture[] oneShotIdleFaces;
	private Texture[] staffPreviewFaces;
	private Texture[] startledFaces;

	private Material takoFaceMat;
	private Texture takoFaceNormal;
	private Texture takoFaceShock;
	private Texture takoFaceBurn;
	private Texture takoFaceHurt;
	private Texture takoFaceSleep;
	private Texture takoFaceCling;
	private Texture takoFaceSmile;
	private Texture takoFaceCandyFall;

	private ParticleSystem changeStaffFX;
	private ParticleSystem changeCostumeFX;

	private GameEnum.CostumeType currCostume;
	#endregion
	#region Animation
	private string idleAnim = "CostumeIdle";
	private string[] oneShotIdleAnimations = new string[] { "CostumeBored", "CostumeFlirt", "CostumeHi" };
	private string[] loopIdleAnimations = new string[] { "CostumeSleepy" };
	private string staffChangedAnim = "CostumeStaffChanged";
	private string[] staffPreviewAnims = new string[] { "CostumeStaffPreview", "CostumeStaffPreview2" };
	private string[] startledAnims = new string[] { "CostumeStartled", "CostumeStartled2" };
	#endregion
	#region Costume
	/// <summary>
	/// True while a ChangeToIdleFace coroutine is pending, so repeated queued idles start only one.
	/// </summary>
	private bool waitIdle;

	/// <summary>
	/// Per-costume caches indexed by the CostumeType value and filled on first use by SetCostume.
	/// </summary>
	private Texture[] costumeBodyTextures = new Texture[6];
	private Texture[] costumeHeadsetTextures = new Texture[6];
	private Texture[] costumeSantaHatTextures = new Texture[3];

	private Material bodyMat;
	private Material headsetMat;
	private Material santaHatMat;

	private GameObject santaHatObject;
	private GameObject newYearHatObject;
	private GameObject bdayHatObject;
	#endregion

	private Transform takoHeadTransform;

	private void Awake() {
		takoObject = gameObject;
		takoTransform = transform;
		takoAnimation = animation;

		// Staff models live under the right hand bone. The staffName order must follow the
		// StaffType enum, because the enum value is used directly as the index.
		Transform armaHandTransform = takoTransform.Find("ArmaTako").Find("Base").Find("Body2").Find("Body1").Find("SholdR").Find("ArmR").Find("HandR");
		string[] staffName = new string[] { "level1", "level2", "level3", "barbar", "king", "xmas_tree", "grinningdragon_staff", "level4", "level5", "goat", "birthday" };
		staffObjects = new GameObject[staffName.Length];
		for (int i = 0; i < staffObjects.Length; ++i) {
			GameObject staffGO = armaHandTransform.Find(staffName[i]).gameObject;
			staffObjects[i] = staffGO;
			staffGO.SetActive(false);
		}

		iCurrStaff = (int)PersonalManager.Instance.GetStaffType();
		staffObjects[iCurrStaff].SetActive(true);

		// All face changes work by swapping the main texture of this one material.
		takoFaceMat = takoTransform.Find("FaceTako").renderer.sharedMaterial;
		takoFaceNormal = LoadFaceTexture("TakoFaceNormal");
		takoFaceShock = LoadFaceTexture("TakoFaceShock");
		takoFaceBurn = LoadFaceTexture("TakoFaceBurn");
		takoFaceHurt = LoadFaceTexture("TakoFaceHurt");
		takoFaceSleep = LoadFaceTexture("TakoFaceSleep");
		takoFaceCling = LoadFaceTexture("TakoFaceCling");
		takoFaceSmile = LoadFaceTexture("TakoFaceSmile");
		takoFaceCandyFall = LoadFaceTexture("TakoFaceLengket");

		// Entry i must match oneShotIdleAnimations[i]: a smile for CostumeBored and CostumeFlirt,
		// and the third face for CostumeHi.
		oneShotIdleFaces = new Texture[] { takoFaceSmile, takoFaceSmile, LoadFaceTexture("TakoFaceSenang") };
		staffPreviewFaces = new Texture[] { takoFaceSmile, takoFaceSmile };
		startledFaces = new Texture[] { takoFaceShock, takoFaceCling };

		// InitCostume sets currCostume before calling SetCostume, so OnCostumeChanged sees no
		// change and skips its effect; this is why changeCostumeFX can be looked up only
		// afterwards.
		InitCostume();

		changeCostumeFX = takoTransform.Find("ChangeCostumeFX").particleSystem;
		changeStaffFX = armaHandTransform.Find("ChangeStaffFX").particleSystem;
	}

	private Texture LoadFaceTexture(string name) {
		return Resources.Load<Texture>("Textures/" + name);
	}

	/// <summary>
	/// Ignores a repeat of the current staff; otherwise it swaps which staff object is active and
	/// plays the preview reaction.
	/// </summary>
	public void SetStaff(GameEnum.StaffType staff) {
		int type = (int)staff;
		if (type != iCurrStaff) {
			staffObjects[iCurrStaff].SetActive(false);
			staffObjects[type].SetActive(true);
			iCurrStaff = type;

			OnStaffPreview();
		}
	}

	/// <summary>
	/// sharedMaterial is the material asset itself, so a face change reaches every renderer that
	/// uses it, without creating a per-renderer copy.
	/// </summary>
	private Texture TakoFace {
		set {
			takoFaceMat.mainTexture = value;
		}
	}

	/// <summary>
	/// When queued, idle follows the current clip and the face resets later through
	/// ChangeToIdleFace, which runs only if the object is active. When immediate, idle crossfades
	/// now and the normal face is set at once.
	/// </summary>
	private void Idle(bool queued = false) {
		if (queued) {
			takoAnimation.CrossFadeQueued(idleAnim);
			if (gameObject.activeSelf) {
				StartCoroutine(ChangeToIdleFace());
			}
		} else {
			takoAnimation.CrossFade(idleAnim);
			TakoFace = takoFaceNormal;
		}
	}

	private IEnumerator ChangeToIdleFace() {
		// Only one instance runs at a time; later calls return at once while waitIdle is true.
		if (waitIdle) yield break;
		waitIdle = true;
		yield return new WaitForSeconds(0.3f);

		// Waits for idle to start and rechecks after each further 0.3 s wait, so a reaction that
		// replaced idle in between keeps its own face.
		while (!takoAnimation.IsPlaying(idleAnim)) {
			while (!takoAnimation.IsPlaying(idleAnim)) {
				yield return null;
			}
			yield return new WaitForSeconds(0.3f);
		}

		if (takoAnimation.IsPlaying(idleAnim)) TakoFace = takoFaceNormal;
		waitIdle = false;
	}

	/// <summary>
	/// Deactivation stops running coroutines, which can leave waitIdle true from an unfinished
	/// ChangeToIdleFace; clearing it lets the face reset work again.
	/// </summary>
	private void OnEnable() {
		waitIdle = false;
		StartCoroutine(CIdle());
	}

	private void OnStaffPreview() {
		// One random index selects both the clip and its face; for example, 1 gives
		// CostumeStaffPreview2 with staffPreviewFaces[1].
		int idx = Random.Range(0, staffPreviewAnims.Length);
		TakoFace = staffPreviewFaces[idx];
		takoAnimation.CrossFade(staffPreviewAnims[idx]);
		Idle(true);

		// A running effect is stopped and cleared first, so every change starts a fresh burst.
		if (changeStaffFX.isPlaying) {
			changeStaffFX.Stop();
			changeStaffFX.Clear();
		}
		changeStaffFX.Play();
	}

	public void OnStaffChanged() {
		takoAnimation.CrossFade(staffChangedAnim);
		Idle(true);
	}

	/// <summary>
	/// Uses the same pairing as the staff preview: startledAnims[i] goes with startledFaces[i].
	/// </summary>
	public void OnDragonChanged() {
		int idx = Random.Range(0, startledAnims.Length);
		TakoFace = startledFaces[idx];
		takoAnimation.CrossFade(startledAnims[idx]);
		Idle(true);
	}

	/// <summary>
	/// Uses Play rather than CrossFade, so the result pose starts at once, and queues no idle. Any
	/// type not listed gets the crash clip with the hurt face.
	/// </summary>
	public void OnGameOver(GameEnum.GameOverType gameOver) {
		switch (gameOver) {
			case GameEnum.GameOverType.FALL_DOWN:
				takoAnimation.Play("ResultFallDown");
				TakoFace = takoFaceShock;
				break;
			case GameEnum.GameOverType.FALL_FRONT:
				takoAnimation.Play("ResultFallFront");
				TakoFace = takoFaceHurt;
				break;
			case GameEnum.GameOverType.BURNT:
				takoAnimation.Play("ResultBurnt");
				TakoFace = takoFaceBurn;
				break;
			case GameEnum.GameOverType.FALL_CANDY:
				takoAnimation.Play("ResultFallCandy");
				TakoFace = takoFaceCandyFall;
				break;
			default:
				takoAnimation.Play("ResultCrash");
				TakoFace = takoFaceHurt;
				break;
		}
	}

	#region CIdle
	private IEnumerator CIdle() {
		// Starts in idle with the normal face, then waits 2 to 6 whole seconds, since the integer
		// Random.Range excludes its maximum.
		Idle();
		yield return new WaitForSeconds(Random.Range(2, 7));

		do {
			while (!takoAnimation.IsPlaying(idleAnim)) {
				yield return null;
			}

			// Draws from both lists as one range: with 3 one-shots and 1 loop, idx 0 to 2 picks a
			// one-shot and idx 3 maps to loopIdleAnimations[0].
			int idx = Random.Range(0, oneShotIdleAnimations.Length + loopIdleAnimations.Length);
			if (idx < oneShotIdleAnimations.Length) {
				string anim = oneShotIdleAnimations[idx];
				TakoFace = oneShotIdleFaces[idx];
				takoAnimation.CrossFade(anim);
				Idle(true);
				// Waits for the clip length plus 3 to 7 seconds before the next pick, by which
				// time the queued idle has taken over.
				float delay = takoAnimation[anim].length + Random.Range(3, 8);
				yield return new WaitForSeconds(delay);
			} else {
				string anim = loopIdleAnimations[idx - oneShotIdleAnimations.Length];
				takoAnimation.CrossFade(anim);
				// Only CostumeSleepy has its own face; any other loop clip keeps the current face.
				if (anim.Equals("CostumeSleepy")) {
					TakoFace = takoFaceSleep;
				}
				// No idle is queued after a loop clip. After its length plus 2 to 6 seconds, an
				// immediate Idle ends it and restores the normal face, followed by a 2 to 4 second
				// pause.
				float delay = takoAnimation[anim].length + Random.Range(2, 7);
				yield return new WaitForSeconds(delay);
				Idle();
				yield return new WaitForSeconds(Random.Range(2, 5));
			}
		} while (enabled);
	}
	#endregion

	public void SetActive(bool active) {
		takoObject.SetActive(active);
	}

	/// <summary>
	/// The getter is private, so outside code can only place the character.
	/// </summary>
	public Vector3 LocalPosition {
		private get {
			return takoTransform.localPosition;
		}
		set {
			takoTransform.localPosition = value;
		}
	}

	private Texture LoadCostumeTexture(string path) {
		return Resources.Load<Texture>("Textures/Costume/" + path);
	}

	/// <summary>
	/// Finds the body and headset materials whose textures SetCostume swaps and the head bone that
	/// hats attach to, then applies the saved costume.
	/// </summary>
	private void InitCostume() {
		bodyMat = takoTransform.Find("BodyTako").renderer.sharedMaterial;
		headsetMat = takoTransform.Find("HeadsetTako").renderer.sharedMaterial;

		takoHeadTransform = takoTransform.Find("ArmaTako").Find("Base").Find("Body2").Find("Body1").Find("Neck").Find("Head");

		currCostume = PersonalManager.Instance.GetCostumeType();
		SetCostume(currCostume);
	}

	#region ShowHat
	/// <summary>
	/// Each Show*Hat instantiates its prefab on first use under the head bone and copies the
	/// prefab's own local position, rotation and scale, so the authored placement holds relative to
	/// the head. Showing one hat hides the other two.
	/// </summary>
	private void ShowSantaHat(bool show) {
		if (show) {
			// Instantiate 
			if (santaHatObject == null) {
				GameObject santaHat = Resources.Load<GameObject>("Prefabs/Preview/PreviewSantaHat");
				santaHatObject = (GameObject)Instantiate(santaHat);
				Transform putriHatTransform = santaHat.transform;
				Transform tHatTransform = santaHatObject.transform;
				tHatTransform.parent = takoHeadTransform;
				tHatTransform.localPosition = putriHatTransform.localPosition;
				tHatTransform.localRotation = putriHatTransform.localRotation;
				tHatTransform.localScale = putriHatTransform.localScale;

				// Kept so that SetCostume can swap the hat texture between the costumes that share
				// this hat.
				santaHatMat = santaHatObject.renderer.sharedMaterial;
			} else if (!santaHatObject.activeSelf) {
				santaHatObject.SetActive(true);
			}
			// Hide new year costume
			if (newYearHatObject != null && newYearHatObject.activeSelf) {
				newYearHatObject.SetActive(false);
			}
			// hide bday hat
			if (bdayHatObject != null && bdayHatObject.activeSelf) {
				bdayHatObject.SetActive(false);
			}
		} else if (santaHatObject != null && santaHatObject.activeSelf) {
			santaHatObject.SetActive(false);
		}
	}

	private void ShowNewYearHat(bool show) {
		if (show) {
			if (newYearHatObject == null) {
				GameObject nyHat = Resources.Load<GameObject>("Prefabs/Preview/PreviewNewYearHat");
				newYearHatObject = (GameObject)Instantiate(nyHat);
				Transform putriHatTransform = nyHat.transform;
				Transform tHatTransform = newYearHatObject.transform;
				tHatTransform.parent = takoHeadTransform;
				tHatTransform.localPosition = putriHatTransform.localPosition;
				tHatTransform.localRotation = putriHatTransform.localRotation;
				tHatTransform.localScale = putriHatTransform.localScale;
			} else if (!newYearHatObject.activeSelf) {
				newYearHatObject.SetActive(true);
			}
			// hide bday hat
			if (bdayHatObject != null && bdayHatObject.activeSelf) {
				bdayHatObject.SetActive(false);
			}
			// Hide santa hat
			if (santaHatObject != null && santaHatObject.activeSelf) {
				santaHatObject.SetActive(false);
			}
		} else if (newYearHatObject != null && newYearHatObject.activeSelf) {
			newYearHatObject.SetActive(false);
		}
	}

	private void ShowBirthdayHat(bool show) {
		if (show) {
			if (bdayHatObject == null) {
				GameObject bdayHat = Resources.Load<GameObject>("Prefabs/Preview/PreviewBdayHat");
				bdayHatObject = (GameObject)Instantiate(bdayHat);
				Transform putriHatTransform = bdayHat.transform;
				Transform tHatTransform = bdayHatObject.transform;
				tHatTransform.parent = takoHeadTransform;
				tHatTransform.localPosition = putriHatTransform.localPosition;
				tHatTransform.localRotation = putriHatTransform.localRotation;
				tHatTransform.localScale = putriHatTransform.localScale;
			} else if (!bdayHatObject.activeSelf) {
				bdayHatObject.SetActive(true);
			}
			// Hide new year costume
			if (newYearHatObject != null && newYearHatObject.activeSelf) {
				newYearHatObject.SetActive(false);
			}
			// Hide santa hat
			if (santaHatObject != null && santaHatObject.activeSelf) {
				santaHatObject.SetActive(false);
			}
		} else if (bdayHatObject != null && bdayHatObject.activeSelf) {
			bdayHatObject.SetActive(false);
		}
	}
	#endregion ShowHat
	#region SetCostume
	private void OnCostumeChanged(GameEnum.CostumeType c) {
		if (c != currCostume) {
			takoAnimation.CrossFade("CostumeChanged");
			TakoFace = takoFaceSmile;
			Idle(true);

			if (changeCostumeFX.isPlaying) {
				changeCostumeFX.Stop();
				changeCostumeFX.Clear();
			}
			changeCostumeFX.Play();
			currCostume = c;
		}
	}

	/// <summary>
	/// A costume's body and headset textures are loaded once and cached by its enum value; the path
	/// arrays are in CostumeType order, and several costumes reuse the plain headset.
	/// </summary>
	public void SetCostume(GameEnum.CostumeType c) {
		int type = (int)c;
		if (costumeBodyTextures[type] == null) {
			string[] bodyPath = new string[] { "BodyTako", "BodyTakoElf", "BodyTakoSanta", "BodyTakoNewYear", "BodyTakoImlek", "BodyTakoBday" };
			string[] headsetPath = new string[] { "HeadsetTako", "HeadsetTakoElf", "HeadsetTakoSanta", "HeadsetTako", "HeadsetTako", "HeadsetTako" };
			costumeBodyTextures[type] = LoadCostumeTexture(bodyPath[type]);
			costumeHeadsetTextures[type] = LoadCostumeTexture(headsetPath[type]);

			// Only SANTA and ELF get a hat texture; both use the santa-hat object with different
			// textures.
			if (c == GameEnum.CostumeType.SANTA) {
				costumeSantaHatTextures[type] = LoadCostumeTexture("SantaHat");
			} else if (c == GameEnum.CostumeType.ELF) {
				costumeSantaHatTextures[type] = LoadCostumeTexture("ElfHat");
			}
		}

		bodyMat.mainTexture = costumeBodyTextures[type];
		headsetMat.mainTexture = costumeHeadsetTextures[type];

		// NORMAL and IMLEK wear no hat, while NEW_YEAR and BIRTHDAY each have their own. Every
		// other costume falls to the santa-hat branch, which needs a hat texture cached for that
		// costume.
		if (c == GameEnum.CostumeType.NORMAL || c == GameEnum.CostumeType.IMLEK) {
			ShowSantaHat(false);
			ShowNewYearHat(false);
			ShowBirthdayHat(false);
		} else if (c == GameEnum.CostumeType.NEW_YEAR) {
			ShowNewYearHat(true);
		} else if (c == GameEnum.CostumeType.BIRTHDAY) {
			ShowBirthdayHat(true);
		} else {
			ShowSantaHat(true);
			santaHatMat.mainTexture = costumeSantaHatTextures[type];
		}
		
		// Called after the textures are applied; it plays the reaction and effect only when the
		// costume differs from currCostume, which it then updates.
		OnCostumeChanged(c);
	}

	/// <summary>
	/// Destroys the hat instances created by the Show*Hat methods and leaves the materials and
	/// textures loaded from Resources alone.
	/// </summary>
	public void DestroyResources() {
		if (santaHatObject != null) {
			santaHatMat = null;
			Destroy(santaHatObject);
		}
		if (newYearHatObject != null) {
			Destroy(newYearHatObject);
		}
		if (bdayHatObject != null) {
			Destroy(bdayHatObject);
		}
	}
	#endregion

	public void EnterFromTop(Vector3 finalPos) {
		StartCoroutine(CEnterFromTop(finalPos));
	}
	/// <summary>
	/// Waits one frame, places the character at height 10 above the final x and z, then drops below
	/// the target, bounces up and settles. With finalPos.y = 1, the heights go 10 to 0.6 over 0.3
	/// s, to 1.8 over 0.1 s, and to 1 over 0.1 s.
	/// </summary>
	private IEnumerator CEnterFromTop(Vector3 finalPos) {
		yield return null;
		float startY = 10;
		float targetY = finalPos.y - 0.4f;
		LocalPosition = new Vector3(finalPos.x, startY, finalPos.z);
		yield return StartCoroutine(CLerpLocalPosY(startY, targetY, 0.3f));

		startY = targetY;
		targetY = finalPos.y + 0.8f;
		yield return StartCoroutine(CLerpLocalPosY(startY, targetY, 0.1f));

		startY = targetY;
		targetY = finalPos.y;
		yield return StartCoroutine(CLerpLocalPosY(startY, targetY, 0.1f));

		// Snaps to the exact final position, which also covers a lerp cut short because the
		// component was disabled.
		LocalPosition = finalPos;
	}

	/// <summary>
	/// Moves only y and keeps the x and z read at the start; it uses real time, so Time.timeScale
	/// does not slow it.
	/// </summary>
	private IEnumerator CLerpLocalPosY(float startY, float targetY, float dur) {
		Vector3 pos = LocalPosition;

		float currTime = Time.realtimeSinceStartup;
		float lastTime = currTime;
		float elapsedTime = 0;
		float mod = 1 / dur;
		while (enabled && elapsedTime < dur) {
			yield return null;
			currTime = Time.realtimeSinceStartup;
			elapsedTime += currTime - lastTime;
			// r is elapsed time as a fraction of dur; for example, 0.15 s of 0.3 s gives 0.5. It
			// can pass 1 on the last frame, and Mathf.Lerp clamps that to targetY.
			float r = elapsedTime * mod;
			pos.y = Mathf.Lerp(startY, targetY, r);
			LocalPosition = pos;
			lastTime = currTime;
		}
	}
}
