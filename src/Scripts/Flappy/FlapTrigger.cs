/*
 * When the player touches it, the pickup is consumed, the runner enters flap mode for this
 * object's world, and the pickup hides.
 */
using UnityEngine;

public class FlapTrigger : MonoBehaviour
{
	void OnTriggerEnter(Collider c) {
		if(c.CompareTag("Player")) {
			RunnerController runner = GameManager.Runner;
			runner.TakeItem();	// deactivate pickup
            runner.EnterFlap(GetComponent<WorldObject>().world);
            gameObject.SetActive(false);
        }
	}
}
