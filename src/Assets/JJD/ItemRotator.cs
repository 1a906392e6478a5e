/*
 * Spins the object one degree about its y axis every frame, so the speed depends on the frame
 * rate.
 */
using UnityEngine;

// General Purpose rotator script
public class ItemRotator : MonoBehaviour 
{
	Transform fxTransform;

	void Awake()
	{
		fxTransform = GetComponent<Transform>();
	}

	void Update () 
	{
		Vector3 v = fxTransform.eulerAngles;
		v.y += 1;
		fxTransform.eulerAngles = v;
	}
}
