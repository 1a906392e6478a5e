/*
 * Fades a box's shared material from opaque toward transparent once the box is made visible, and
 * tells the player whether it is over an empty or a filled slot. Setting Visible restarts the
 * fade, Update advances it each frame, and OnTriggerStay calls OnSafe or OnDanger on the player
 * while the player's collider stays inside.
 */
using UnityEngine;

// Box shadow script
public class JJDBoxShadow : MonoBehaviour 
{
    public int ColumnID;

	Renderer boxRenderer;
	Material boxMat;
	
	Transform boxTransform;
	bool toTransparent;
	float shadowTime;
	const float SHADOW_TIME = 1.25f;
	const float SHADOW_MOD = 0.8f;

    public bool isEmpty;
    public bool IsEmpty
    {
        get { return isEmpty; }
        set
        {
            isEmpty = value;
            boxRenderer.enabled = !isEmpty;
        }
    }

	public Vector3 Position
	{
		set { boxTransform.position = value; } 
	}

	public bool Visible
	{
		get { return boxRenderer.enabled;}
		set 
		{
			boxRenderer.enabled = value;
			if (value)
			{
				toTransparent = value;
				shadowTime = 0.0f;
			}
			else
			{
				toTransparent = false;
			}
		}
	}

	public bool Active
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	void Awake()
	{
		boxTransform = GetComponent<Transform>();
		boxRenderer = GetComponent<Renderer>();
		// The shared material is changed, so every renderer using it fades together.
		boxMat = boxRenderer.sharedMaterial;
	}

	void Update()
	{
		if (toTransparent)
		{
			shadowTime += Time.deltaTime;
			Color newColor = boxMat.color;
			// Alpha reaches 0 after 1.25 seconds, since 1.25 × 0.8 = 1.
			newColor.a = Mathf.Lerp(1f, 0f, shadowTime * SHADOW_MOD);
			if (newColor.a < 0f) // Setting back to zero
			{
				newColor.a = 0f;
				toTransparent = false;
			}
			boxMat.color = newColor;
		}
	}

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (IsEmpty)
                JJDManager.JJDPlayer.OnSafe();
            else
                JJDManager.JJDPlayer.OnDanger();
        }
    }

}
