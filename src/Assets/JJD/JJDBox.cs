using UnityEngine;

// JJD Box
public class JJDBox : MonoBehaviour 
{
	Transform boxTransform;
	Rigidbody rigid;
	BoxCollider boxCol;
	BoxCollider bottomCol;

    public bool IsBox1 { get; set; }

	public bool isEmpty;
	public bool IsEmpty
	{
		get { return isEmpty; }
		set 
		{
			// Needs Awake to have run. An empty box turns both colliders into triggers and hides
			// itself, so the player passes through it.
			isEmpty = value;
			boxCol.isTrigger = isEmpty; // Turn the collider to a trigger
			bottomCol.isTrigger = isEmpty;
			renderer.enabled = !isEmpty;
		} 
	}

	public Vector3 Position
	{
		set { boxTransform.position = value; } 
	}

	// Set the parameters of the box together with its bottom collider
	public void SetBox(Vector3 eulerAngles, Vector3 boxCenter, Vector3 boxSize, Vector3 bottomCenter, Vector3 bottomSize)
	{
		boxTransform.eulerAngles = eulerAngles;
		boxCol.center = boxCenter;
		boxCol.size = boxSize;
		bottomCol.center = bottomCenter;
		bottomCol.size = bottomSize;
	}

	public bool IsKinematic
	{
		set { rigid.isKinematic = value; } 
	}

	void Awake()
	{
		boxTransform = GetComponent<Transform>();
		rigid = GetComponent<Rigidbody>();
		boxCol = GetComponent<BoxCollider>();
		// Requires a child named "Bottom" with a BoxCollider, or Awake throws.
		bottomCol = boxTransform.Find("Bottom").GetComponent<BoxCollider>();
	}

	// Collision handler for box to be placed somewhat precisely
	void OnCollisionEnter(Collision c)
	{
		ContactPoint[] contacts = c.contacts;
		// Only contacts on the bottom collider count. The player there is squashed and the box
		// hidden; anything else fixes the box in place.
		foreach (ContactPoint point in contacts)
		{
			if (point.thisCollider.CompareTag("JJDBoxBottom"))
			{
				if (point.otherCollider.CompareTag("Player"))
				{
					JJDManager.JJDPlayer.Squash();
					
					// Hide the box
					gameObject.SetActive(false);
				}
				else
				{
                    // Fix the position of the box
					IsKinematic = true;
				}
			}
		}
	}

	// Collision handler on triggers
	void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			IsKinematic = true; // Fix the box's position

			// Increment the combo and score
			JJDManager.JJDPlayer.Jump();
		}
	}
}
