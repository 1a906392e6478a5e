using UnityEngine;

// Another script to maintain the bottom box collider
// This is a question regarding collider stacking bug of Unity3d. IsKinematic is set true to prevent repositioning.
// However due to Unity3d bug, if the two colliders were stacked, each of them would fly up in opposite directions.
// This was avoided by setting a bottom collider to handle collision at the bottom of the box, so that the script cannot handle
// the collision.
public class JJDBoxBottom : MonoBehaviour 
{
	void OnCollisionEnter(Collision c)
	{
		// Offset of the first contact from this object, used only for logging.
		Vector3 pos = c.contacts[0].point - transform.position;
		Debug.Log(pos);

		GameObject other = c.gameObject;
		if (other.CompareTag("Player"))
		{
			JJDManager.JJDPlayer.Squash();
			// Deactivates only the object this script is on. Its parent stays active.
			gameObject.SetActive(false);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			JJDManager.JJDPlayer.Jump();
		}
	}
}
