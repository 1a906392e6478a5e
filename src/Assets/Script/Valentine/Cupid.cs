/*
 * Valentine cupid that shoots arrows at hearts the player clicks. It only listens while enabled:
 * Enter shows the bow and wing, Start begins the wing idle and enables it, and Exit hides them and
 * disables it. Arrows come from a lazily filled pool of three. Each arrow's hit is forwarded as
 * HitEvent with the heart's transform.
 */
using UnityEngine;
using UnityEngine.Events;

public class Cupid : MonoBehaviour {

	public event UnityAction<Transform> HitEvent;

	private Transform cupidTransform;

	private Animation cupidAnim;

	private Camera cam;


	private GameObject cupidBow;

	private GameObject cupidWing;
	private Animation cupidWingAnim;
	
	private CupidArrow[] arrows = new CupidArrow[3];


	void Awake()	{
		cupidTransform = transform;

		cupidAnim = animation;

		cam = Camera.main;


		cupidBow = cupidTransform.Find("ArmaTako/Base/Body2/Body1/SholdL/ArmL/HandL/LoveBow").gameObject;

		cupidWing = cupidTransform.Find("BigWing").gameObject;
		cupidWingAnim = cupidWing.animation;


		cupidBow.SetActive(false);
		cupidWing.SetActive(false);
	}

	void Update()	{
		if(Input.GetMouseButtonDown(0))	{
			var ray = cam.ScreenPointToRay(Input.mousePosition);

			RaycastHit hit;
			// Only hits within 60 units count, and only on hearts in front of the cupid along z.
			if(Physics.Raycast(ray, out hit, 60.0f))	{
				var target = hit.transform;
				var obj = target.gameObject;

				if(obj.CompareTag("CupidHeart"))	{
					if(obj.transform.position.z - cupidTransform.position.z > 0.0f)	{
						ShootArrow(target);
					}
				}
			}
		}
	}

	void ShootArrow(Transform target)	{
		var arrow = GetArrow();

		Vector3 pos = cupidTransform.position;
		// The arrow starts 2 units ahead of the cupid.
		pos.z += 2.0f;
		arrow.Position = pos;

		arrow.Shoot(target);
		
		cupidAnim.CrossFade("Shoot Arrow");
		cupidAnim.CrossFadeQueued("Fly Idle");
	}

	CupidArrow GetArrow()	{
		// Returns the first empty slot, filled with a new inactive arrow, or else the first
		// inactive pooled arrow.
		for(int i=0;i<arrows.Length;++i)	{
			CupidArrow arrow = arrows[i];

			if(arrow == null)	{
				var go = (GameObject) Instantiate(Resources.Load("Prefabs/Valentine/CupidArrow"));
				arrow = go.GetComponent<CupidArrow>();
				arrow.ArrowHit += OnArrowHit;

				go.SetActive(false);

				arrows[i] = arrow;
				return arrow;
			}
			else	{
				if(!arrow.gameObject.activeSelf)	{
					return arrow;
				}
			}
		}

		Debug.LogError("No arrow");
		// When all three are in flight, the first arrow is returned; its Shoot call then does
		// nothing because it is still marked as shot.
		return (arrows[0]);
	}

	public void Enter()	{
		cupidBow.SetActive(true);
		cupidWing.SetActive(true);

		cupidWingAnim.Play("Pop Out");
	}

	public void Start()	{
		cupidWingAnim.Play("Idle");

		enabled = true;
	}

	public void Exit()	{
		if(cupidBow.activeSelf)	{
			cupidBow.SetActive(false);
		}

		if(cupidWing.activeSelf)	{
			cupidWing.SetActive(false);
		}

		enabled = false;
	}

	void OnArrowHit(Collider other)	{
		if(HitEvent != null)	{
			HitEvent(other.transform);
		}
	}

	void OnDestroy()	{
		HitEvent = null;
	}
}
