/*
 * Drives an orthographic camera that eases toward a target position and size. Awake places it at a
 * fixed offset, Reset snaps it onto the player and records the z band used for clamping, and
 * ZoomTo or RetargetCamera only change the targets, which Update then lerps toward each frame.
 * Reset must run before ZoomTo or RetargetCamera, because startZ and the z limits stay 0 until it
 * does.
 */
using UnityEngine;

// Camera script used on Jjd (Jump jump dash) gamemode
public class CameraJJD : MonoBehaviour 
{
	Camera cam;
	Transform cameraTransform;

	Vector3 targetPos;
	float targetSize;

	const int ORTHO_SIZE_NORMAL = 15;
	const int ORTHO_SIZE_ZOOM = 10;
	const float ZOOM_LIMIT_Y_DOWN = 7.5f;
	const float ZOOM_LIMIT_Z = 3f;
	/// <summary>
	/// Reset sets the limits to startZ minus and plus 3, so ZoomTo can pan at most 3 units along z.
	/// </summary>
	float startZ, limitLeft, limitRight;
	const float ZOOM_OFFSET_Y = 4f;

	const float TRANSITION_SPEED = 10.0f;

	readonly Vector3 normalOffset = new Vector3(-6f, 8.7f, 0f);
	readonly Vector3 normalEuler = new Vector3(0f, 270f, 0f);

	public Vector3 TargetPos
	{
		set { targetPos = value; }
	}

	public float TargetSize
	{
		set { targetSize = value; }
	}

	void Awake()
	{
		cam = GetComponent<Camera>();
		cameraTransform = GetComponent<Transform>();	
		
		cameraTransform.position = normalOffset;
		cameraTransform.eulerAngles = normalEuler;

		cam.orthographicSize = ORTHO_SIZE_NORMAL;

		targetPos = cameraTransform.position;
		targetSize = ORTHO_SIZE_NORMAL;
	}

	public void Reset(Vector3 playerPos)
	{
		targetPos = playerPos + normalOffset;
		// x is pinned to the offset, so the camera's distance from the play plane never follows
		// the player.
		targetPos.x = normalOffset.x;

		targetSize = ORTHO_SIZE_NORMAL;

		cameraTransform.position = targetPos;
		cameraTransform.eulerAngles = normalEuler;

		cam.orthographic = true;
		cam.orthographicSize = targetSize;

		startZ = targetPos.z;
		limitLeft = startZ - ZOOM_LIMIT_Z;
		limitRight = startZ + ZOOM_LIMIT_Z;
	}

	void Update () 
	{
		// At 60 fps t is about 0.17, so each frame closes about a sixth of the remaining gap; Lerp
		// clamps t above 1.
		float t = Time.deltaTime * TRANSITION_SPEED;
		cameraTransform.position = Vector3.Lerp(cameraTransform.position, targetPos, t );
		cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetSize, t);
	}

	//Retarget camera when player die
	public void RetargetCamera(float yPos)
	{
		targetPos = new Vector3(normalOffset.x, yPos + normalOffset.y, startZ + normalOffset.z);
		targetSize = ORTHO_SIZE_NORMAL;
	}

	// Move the camera according to player position
	public void ZoomTo(Vector3 pos)
	{
		targetPos = pos;
		targetPos.x = normalOffset.x; // No parallax effect, so set x to normal offset 
		targetPos.y += ZOOM_OFFSET_Y; // Offset so that the player is more toward bottom of the screen
		// Example: a player at y = 2 gives 6 after the offset, which is raised to 7.5.
		if (targetPos.y < ZOOM_LIMIT_Y_DOWN)
		{
			targetPos.y = ZOOM_LIMIT_Y_DOWN;
		}

		if (targetPos.z < limitLeft)
		{
			targetPos.z = limitLeft;
		}
		else if (targetPos.z > limitRight)
		{
			targetPos.z = limitRight;
		}

		targetSize = ORTHO_SIZE_ZOOM;
	}
}
