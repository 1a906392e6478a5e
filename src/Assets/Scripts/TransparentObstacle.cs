/*
 * Switches an obstacle to a transparent material once the runner's z passes it, and restores the
 * opaque material when the obstacle is disabled. The transparent material is loaded by appending
 * "Transparent" to the opaque material's name, inside the object's world folder.
 */
using UnityEngine;

public class TransparentObstacle : MonoBehaviour {
	
	/// <summary>
	/// With zero, the switch happens as soon as the runner's z exceeds the obstacle's z.
	/// </summary>
	const float TRANSPARENT_DISTANCE = 0.0f;
	static bool allowTransparent = true; 
	public static bool AllowTransparent { 
		set{ allowTransparent = value; }
	}
	
	Transform obstacleTransform;
	Material opaqueMaterial;
	Material transparentMaterial;
	bool transparent = false;
	void Start () {
		obstacleTransform = transform;
		opaqueMaterial = renderer.sharedMaterial;
		WorldObject wo = GetComponent<WorldObject>();
		transparentMaterial = Resources.Load<Material>("Materials/Map/"+wo.world+"/"+opaqueMaterial.name+"Transparent");
	}

	void OnDisable () {
		if(transparent){
			transparent = false;
			renderer.sharedMaterial = opaqueMaterial;
		}
	}
	
	void Update () {
		// Once it is transparent, the distance check stops until OnDisable resets the flag.
		if(allowTransparent && !transparent){
			float z = GameManager.Runner.RunnerPosition.z - obstacleTransform.position.z;
			if(z > TRANSPARENT_DISTANCE){
				transparent = true;
				renderer.sharedMaterial = transparentMaterial;
			}
		}
	}
}
