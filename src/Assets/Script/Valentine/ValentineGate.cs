/*
 * Gate that plays its open animation and door sound once, when the player first enters after each
 * activation.
 */
using UnityEngine;

public class ValentineGate : MonoBehaviour {
	
	private AudioClip doorOpen;

	private bool closed;

	void Start()	{
		doorOpen = SoundManager.LoadSFX("bukaPintu");
	}

	void OnTriggerEnter(Collider other)	{
		if(other.CompareTag("Player"))	{
			if(closed)	{
				Animation anim = animation;
				anim.Play("Open");
				anim.CrossFadeQueued("Idle Opened");

				SoundManager.Instance.PlaySFX(doorOpen);

				closed = false;
			}
		}
	}

	void OnEnable()	{
		// Re-arms the gate every time it is enabled, including after pooling reuse.
		closed = true;
	}
}
