/*
 * Knocks an object aside on PushAway: its child colliders go off and a coroutine moves, lifts and
 * spins it for a fixed number of physics steps. Enabling or disabling the component undoes a push,
 * restoring the saved local pose and switching the colliders back on.
 */
using UnityEngine;
using System.Collections;

public class PushBehaviour : MonoBehaviour {
	
	// per physics step
	private const float PUSH_SPEED_X = 0.5f;
	private const float PUSH_SPEED_Y = 0.4f;
	private const float PUSH_SPEED_Z = 0.3f;
	private const float PUSH_GRAVITY = -0.03f;
	private const float PUSH_SPIN = 12f;
	private const int PUSH_STEPS = 50;
	
	private Transform pushTransform;
	private Collider[] colliders;
	private Vector3 startPosition;
	private Quaternion startRotation;
	private bool pushed;
	
	void Awake() {
		pushTransform = transform;
	}
	
	void OnEnable() {
		Restore();
	}
	
	void OnDisable() {
		Restore();
	}
	
	public void PushAway() {
		if(pushed){
			return;
		}
		pushed = true;
		
		colliders = GetComponentsInChildren<Collider>();
		foreach(Collider c in colliders){
			c.enabled = false;
		}
		
		startPosition = pushTransform.localPosition;
		startRotation = pushTransform.localRotation;
		StartCoroutine(CPushAway());
	}
	
	IEnumerator CPushAway() {
		// away from the middle lane; from the middle lane to either side
		float side = pushTransform.position.x;
		if(side == 0f){
			side = Random.Range(0, 2) == 0 ? -1f : 1f;
		}
		// Per step the object moves 0.5 sideways and 0.3 in z, while y speed starts at 0.4 and
		// loses 0.03, so after 50 steps it is 25 out and 16.75 below its start.
		Vector3 velocity = new Vector3(side > 0f ? PUSH_SPEED_X : -PUSH_SPEED_X, PUSH_SPEED_Y, PUSH_SPEED_Z);
		Vector3 euler = pushTransform.eulerAngles;
		
		for(int i = 0; i < PUSH_STEPS; ++i){
			yield return new WaitForFixedUpdate();
			
			pushTransform.position = pushTransform.position + velocity;
			velocity.y += PUSH_GRAVITY;
			euler.z -= velocity.x > 0f ? PUSH_SPIN : -PUSH_SPIN;
			pushTransform.eulerAngles = euler;
		}
	}
	
	void Restore() {
		if(!pushed){
			return;
		}
		pushed = false;
		
		StopAllCoroutines();
		pushTransform.localPosition = startPosition;
		pushTransform.localRotation = startRotation;
		// colliders is set in PushAway, which the pushed check guarantees has run.
		foreach(Collider c in colliders){
			c.enabled = true;
		}
	}
}
