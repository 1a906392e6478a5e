/*
 * On any trigger entry, makes the runner take the item, boosts super speed, and hides the emblem.
 */
using UnityEngine;

public class SuperEmblem : MonoBehaviour {

	void OnTriggerEnter (Collider c) {
		RunnerController r = GameManager.Runner;
		r.TakeItem();
		r.BoostSuperSpeed();
		gameObject.SetActive(false);
	}
}
