/*
 * Keeps one burn state for all burnables: Burn tells the GameManager only when the static flag
 * changes, and each StartBurn lights fire particles once per object, a tree look for Tree or
 * Branch tags, with an optional sound. Putting the fire out, by Burn(false) or Reset, stops all
 * fire effects and rearms every burnable, but only after some fire was lit.
 */
using UnityEngine;

public class BurnableBehaviour : MonoBehaviour {
	private const int CHANNEL_BURN = 9;
	
	private static bool isBurnt;
	private static bool enableSFX = true;
	private static bool fireLit;
	private static AudioClip burnSFX;
	
	private bool isBurnStarted;
	
	public static bool IsBurnt {
		get { return isBurnt; }
	}
	
	public bool IsBurnStarted {
		get { return isBurnStarted; }
	}
	
	public static void Burn(bool burn) {
		// Runs before the change check, so Burn(false) puts out a lit fire even when isBurnt was
		// already false.
		if(!burn) {
			PutOutFire();
		}
		
		if(isBurnt != burn) {
			isBurnt = burn;
			Singleton<GameManager>.Instance.OnStartBurn(burn);
		}
	}
	
	public static void Reset() {
		enableSFX = true;
		Burn(false);
	}
	
	public static void SetEnableSFX(bool enable) {
		enableSFX = enable;
	}
	
	private static void PutOutFire() {
		if(!fireLit) {
			return;
		}
		fireLit = false;
		
		Singleton<ParticleManager>.Instance.StopAllFireParticleFX();
		
		BurnableBehaviour[] burnables = (BurnableBehaviour[])FindObjectsOfType(typeof(BurnableBehaviour));
		foreach(BurnableBehaviour bb in burnables) {
			bb.isBurnStarted = false;
		}
	}
	
	private void OnEnable() {
		isBurnStarted = false;
		
		DragonController dragon = (DragonController)FindObjectOfType(typeof(DragonController));
		if(dragon != null) {
			dragon.AddBurnable(this);
		}
	}
	
	public void StartBurn() {
		if(isBurnStarted || !gameObject.activeInHierarchy) {
			return;
		}
		isBurnStarted = true;
		fireLit = true;
		
		ParticleManager particleManager = Singleton<ParticleManager>.Instance;
		if(CompareTag("Tree") || CompareTag("Branch")) {
			particleManager.PlayFireTreeParticleFX(transform.position);
		} else {
			particleManager.PlayFireParticleFX(transform.position);
		}
		
		if(enableSFX) {
			if(burnSFX == null) {
				burnSFX = SoundManager.LoadSFX("Burn");
			}
			Singleton<SoundManager>.Instance.PlaySFX(burnSFX, CHANNEL_BURN);
		}
	}
}
