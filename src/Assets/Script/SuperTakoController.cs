/*
 * Handles the runner's collisions in fly mode. Dragons are ignored. A head-on hit on ground ends
 * the game with a wall crash, and any other head-on hit pushes the obstacle away. Trees push their
 * registered children and themselves; other objects push an ancestor found by walking up the
 * hierarchy.
 */
using UnityEngine;

public class SuperTakoController : MonoBehaviour {
	
	private RunnerController runner;

	void Start () {
		runner = GameManager.Runner;
	}
	
	void OnControllerColliderHit(ControllerColliderHit c){
		if(Singleton<GameManager>.Instance.GetMode() == GameEnum.GameState.FLY) {
			GameObject g = c.gameObject;
			if(g.CompareTag("Dragon")){
				return;
			}
			
			var collidedAngle = Vector3.Angle(c.normal, Vector3.forward);
			// A hit counts as head-on when the contact normal is more than 130 degrees from
			// forward, that is, it points mostly back toward the runner.
			if(collidedAngle > 130.0f && collidedAngle < 230.0f)	{
				if(g.name.Contains("Ground")){
					runner.SetGameOverType(GameEnum.GameOverType.WALL_CRASH);
					runner.Crash();
				}else{
					PushAway(c.gameObject);
				}
			}
		}
	}
	
	void PushAway(GameObject o){
		bool other = false;
		
		if(o.CompareTag("Tree")){
			WorldTree w = o.GetComponent<WorldTree>();
			
			if(w == null){
				other = true;
			}else{
				Transform[] childrens = w.GetChildrens();
				foreach(Transform child in childrens){
					child.GetComponent<PushBehaviour>().PushAway();
				}
			
				o.GetComponent<PushBehaviour>().PushAway();
			}
		}else{
			other = true;
			if(o.CompareTag("YakRun")){
				o.animation.Play("Crash");
			}
		}
		
		if(other){
			Transform t = o.transform;
			Transform parent = t.parent.parent.parent;
			
			// Climbs until t is exactly two levels below its root and pushes that object, so o
			// must sit at least two levels deep and that ancestor must have a PushBehaviour.
			while(parent != null){
				t = t.parent;
				parent = t.parent.parent.parent;
			}
			t.GetComponent<PushBehaviour>().PushAway();
		}
	}
}
