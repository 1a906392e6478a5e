/*
 * Ends or crashes a yak ride on collision, and deactivates the yak once it is more than 100 units
 * ahead of the runner in z.
 */
using UnityEngine;

public class YakController : MonoBehaviour {
	
	Transform yakTransform;
	Transform takoTransform;
	void Awake(){
		yakTransform = GetComponent<Transform>();
	}
	void Start () {
		takoTransform = GameManager.Runner.transform;
	}
	
	// Update is called once per frame
	void Update () {
	    if(yakTransform.position.z - takoTransform.position.z > 100.0f){
			gameObject.SetActive(false);	
		}
	}
	void OnControllerColliderHit(ControllerColliderHit c){
		if(Singleton<GameManager>.Instance.GetMode() == GameEnum.GameState.YAK_RIDE){
			Collider cl = c.collider;
			if(cl.CompareTag("YakRideEnd")){
				GameManager.Runner.ExitYakRide();
			}else if(!cl.CompareTag("Player")){
				float a = Vector3.Angle(c.normal,Vector3.forward);
				// Angles above 130 degrees mean the surface faces against forward motion, a
				// head-on hit; glancing side contacts are ignored.
				if(a > 130.0f && a<230.0f){
					GameManager.Runner.Crash();
				}
			}
		}
	}
}
