/*
 * Spins the object about z by one degree each frame, so its speed depends on frame rate.
 */
using UnityEngine;

public class ZRotator : MonoBehaviour {
	
	Transform fxTransform;
	void Awake () {
		fxTransform = GetComponent<Transform>();
	}
	
	void Update () {
		Vector3 r = fxTransform.eulerAngles;
		r.z++;
		fxTransform.rotation = Quaternion.Euler(r);
	}
}
