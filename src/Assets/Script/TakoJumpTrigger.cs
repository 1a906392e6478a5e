/*
 * When the player enters, it consumes the item, starts a tako jump into this object's world, and
 * hides the trigger.
 */
using UnityEngine;

public class TakoJumpTrigger : MonoBehaviour {
	
	void OnTriggerEnter(Collider c){
		if(c.CompareTag("Player")){
			RunnerController runner = GameManager.Runner;
			runner.TakeItem();
			
			runner.EnterTakoJump(GetComponent<WorldObject>().world);
			
			gameObject.SetActive(false);
		}
	}
}
