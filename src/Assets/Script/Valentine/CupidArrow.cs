/*
 * Homing arrow. Shoot activates it and flies it toward the target for SHOOT_TIME, pointing its up
 * axis at the target, and it deactivates at the end. Touching a heart raises ArrowHit and hides
 * both the heart and the arrow. Deactivation clears the shot flag, which is what lets the pool
 * reuse the arrow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class CupidArrow : MonoBehaviour {
	private const float SHOOT_TIME = 0.5f;
	private const float LERP_MOD = 2.0f;

	public event UnityAction<Collider> ArrowHit;

	private Transform arrowTransform;

	private bool shot;

	public Vector3 Position {
		set	{ arrowTransform.position = value; }
	}

	void Awake()	{
		arrowTransform = transform;
	}

	public void Shoot(Transform target)	{
		if(shot) {
			return;
		}
		
		if(!gameObject.activeSelf)	{
			gameObject.SetActive(true);
		}
		
		StartCoroutine(CShoot(target));
	}

	IEnumerator CShoot(Transform target)	{
		shot = true;

		var pos = arrowTransform.position;
		float elapsedTime = 0.0f;

		while(elapsedTime < SHOOT_TIME)	{
			yield return new WaitForFixedUpdate();

			elapsedTime += Time.fixedDeltaTime;

			// Each fixed step moves a growing fraction of the remaining gap: with a 0.02 s step,
			// it is 0.04 at first and reaches 1, landing on the target, at 0.5 s.
			float t = elapsedTime * LERP_MOD;

			var targetPos = target.position;
			arrowTransform.up = targetPos - pos;

			pos = Vector3.Lerp(pos, targetPos, t);

			arrowTransform.position = pos;
		}

		gameObject.SetActive(false);
	}

	void OnTriggerEnter(Collider other)	{
		if(other.CompareTag("CupidHeart"))	{
			if(ArrowHit != null)	{
				ArrowHit(other);
			}

			// Deactivating the arrow also stops CShoot and, through OnDisable, resets shot.
			other.gameObject.SetActive(false);

			gameObject.SetActive(false);
		}
	}

	void OnDisable()	{
		shot = false;
	}

	void OnDestroy()	{
		ArrowHit = null;
	}
}
