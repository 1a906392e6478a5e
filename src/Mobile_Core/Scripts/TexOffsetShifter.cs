using UnityEngine;

public class TexOffsetShifter : MonoBehaviour {

	 /// <summary>
	 /// Per frame, not per second: 0.3 gives 0.003 UV, about 333 frames per cycle.
	 /// </summary>
	 private const float SHIFTSPEED_MOD = 0.01f; //shortspeed control
	 
	 public Material mat = null;
	 private Vector2 offset;
	 
	 [Range(0.0f, 1.0f)]
	 public float shiftSpeed = 0.3f; // max shift speed

 	void Awake () 
	{
		offset = mat.mainTextureOffset;
	}
	 
	void SetTextureOffset(Vector2 o)
	{
		mat.mainTextureOffset = o;
	}

	void Update () {
		//keep shifting off
		offset.y += shiftSpeed * SHIFTSPEED_MOD;
		// Wraps to 0 rather than subtracting 1, so the small overshoot is dropped.
		if(offset.y > 1.0f){ offset.y = 0.0f; }
		//and apply all of this to the tex
		SetTextureOffset(offset);
	}

	/// <summary>
	/// Resets to zero, not to the offset read in Awake.
	/// </summary>
	void OnDestroy () {
		//and returning back material
		SetTextureOffset(Vector2.zero);
	}

}
