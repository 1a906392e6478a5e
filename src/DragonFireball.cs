using UnityEngine;

public class DragonFireball : MonoBehaviour {
	private GameEnum.GameWorld world;
	
	public GameEnum.GameWorld World {
		set { world = value; }
	}
	
	private void Awake() {
		// RunnerController.UseBarrier takes a barrier for a hit by an object tagged Fireball
		gameObject.tag = "Fireball";
	}
	
	// A fireball particle hit something: in the Ruins it burns the runner, elsewhere it is only the look of the burning
	private void OnParticleCollision(GameObject other) {
		if(world != GameEnum.GameWorld.Ruins || !other.CompareTag("Player")) {
			return;
		}
		
		RunnerController runner = GameManager.Runner;
		if(runner.IsStop() || runner.UseBarrier(gameObject)) {
			return;
		}
		
		Singleton<CameraController>.Instance.ChangeView(GameEnum.GameState.GAME_OVER);
		runner.SetGameOverType(GameEnum.GameOverType.BURNT);
		runner.Crash();
	}
}
