/*
 * The first time the player touches this trigger after each enable, the runner takes the item and
 * flies from the booth. OnEnable rearms it.
 */
using UnityEngine;

public class PhoneBoothBehaviour : MonoBehaviour
{
	private Transform phoneTransform;
	
	private bool entered;
	
	void Awake()
	{
		phoneTransform = GetComponent<Transform>();
	}
	
	void OnTriggerEnter(Collider c)
	{
		if (c.CompareTag("Player")) {
			
			if (!entered) {
		        RunnerController runner = GameManager.Runner;
				runner.TakeItem();
				runner.Fly(phoneTransform);
				
				entered = true;
			}
		}
	}
	
	void OnEnable()
	{
		entered = false;
	}
}
