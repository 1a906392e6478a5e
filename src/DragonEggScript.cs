/*
 * Spins a collectible egg and hands it to the runner on contact. Update turns the egg 1 degree per
 * frame around y. The trigger gives the egg to the runner, notifies the game manager, shows the
 * egg flying in the GUI, leaves TAKO_JUMP mode if active and hides the egg.
 */
using UnityEngine;

public class DragonEggScript : MonoBehaviour {
	
	private Transform eggTransform;
	private Vector3 euler;
	
	private void Awake() {
		eggTransform = GetComponent<Transform>();
	}
	
	private void Update() {
		// Detaching the first child while rotating keeps it from turning with the egg. This
		// requires the egg to have at least one child.
		Transform signTrans = eggTransform.GetChild(0);
		signTrans.parent = null;
		
		euler.y = euler.y + 1f;
		eggTransform.eulerAngles = euler;
		
		signTrans.parent = eggTransform;
	}

	private void OnTriggerEnter(Collider c) {
		if(c.CompareTag("Player")) {
			RunnerController runner = GameManager.Runner;
			runner.AddEgg();
			runner.TakeItem();
			Singleton<GameManager>.Instance.NotifyEggAdded();
			
			GUIManager.FlyEgg(runner.RunnerPosition);
			if(Singleton<GameManager>.Instance.GetMode() == GameEnum.GameState.TAKO_JUMP) {
				runner.ExitTakoJump();
			}
			
			gameObject.SetActive(false);
		}		
	}
	
}
