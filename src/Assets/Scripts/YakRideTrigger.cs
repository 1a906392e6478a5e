/*
 * When the player enters, starts a yak ride from this trigger's transform, then hides the trigger
 * so it fires once.
 */
using UnityEngine;

public class YakRideTrigger : MonoBehaviour {
	
	void Awake () {
	}
	
	void OnTriggerEnter(Collider c){
		if(c.CompareTag("Player")){
			GameManager.Runner.EnterYakRide(transform);
			gameObject.SetActive(false);
		}
	}
}
