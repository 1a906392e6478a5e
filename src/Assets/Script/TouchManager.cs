/*
 * Turns the first touch into static events. Began, Moved and Ended are raised for every phase. A
 * swipe fires once per touch, as soon as it moves more than MIN_DISTANCE_SWIPE on either axis. A
 * tap fires on release when no swipe fired, the finger moved less than that distance, and the
 * touch lasted under 0.5 s. Thresholds scale with screen width against a 480-pixel reference.
 */
using UnityEngine;

public class TouchManager : Singleton<TouchManager> {
	public delegate void OnTouchEvent(Vector2 pos);
	public static event OnTouchEvent OnTouchBegan;
	public static event OnTouchEvent OnTouchEnded;
	public static event OnTouchEvent OnTouchMoved;

	public delegate void OnTapEvent(Vector2 pos);
	public static OnTapEvent OnTap;

	public delegate void OnSwipeEvent(SwipeEvent ev);
	public static OnSwipeEvent OnSwipe;

	private Vector2 startTouchPos;
	private Vector2 endTouchPos;
	private bool isSwipe;

	private float startTouchTime;

	private static readonly float SQR_DISTANCE_SWIPE;
	private static readonly float MIN_DISTANCE_SWIPE;

	static TouchManager()	{
		// At 960 pixels wide the scale is 2, so a swipe needs 40 pixels and a tap must stay under
		// 1600 squared pixels, which is the same 40 pixels.
		float scale = Screen.width / 480f;
		SQR_DISTANCE_SWIPE = scale * scale * 400f;
		MIN_DISTANCE_SWIPE = scale * 20f;
	}

	void Awake()	{
		startTouchTime = 0.0f;

		gameObject.name = "Touch Manager";
	}

	void TriggerOnTouchBegan(Vector2 pos)	{
		if(OnTouchBegan != null)	{
			OnTouchBegan(pos);
		}
	}

	void TriggerOnTouchMoved(Vector2 pos)	{
		if(OnTouchMoved != null)	{
			OnTouchMoved(pos);
		}
	}

	void TriggerOnTouchEnded(Vector2 pos)	{
		if(OnTouchEnded != null)	{
			OnTouchEnded(pos);
		}
	}

	void TriggerOnTap(Vector2 pos)	{
		if(OnTap != null)	{
			OnTap(pos);
		}
	}

	void TriggerOnSwipe(SwipeEvent ev)	{
		if(OnSwipe != null)	{
			OnSwipe(ev);
		}
	}

	void Update()	{
		if(Input.touchCount <= 0) {
			return;
		}

		// Only the first touch is tracked; other fingers are ignored.
		Touch touch = Input.touches[0];
		switch(touch.phase)	{
		case TouchPhase.Began:
			startTouchPos = touch.position;

			startTouchTime = Time.time;

			TriggerOnTouchBegan(startTouchPos);

			isSwipe = false;
			break;
		case TouchPhase.Moved:
			Vector2 pos = touch.position;

			// isSwipe stops a second swipe firing during the same touch and stops a tap on
			// release.
			if(!isSwipe)	{
				float distanceX = pos.x - startTouchPos.x;
				float distanceY = pos.y - startTouchPos.y;

				if(Mathf.Abs(distanceX) > MIN_DISTANCE_SWIPE || Mathf.Abs(distanceY) > MIN_DISTANCE_SWIPE)	{
					TriggerOnSwipe(new SwipeEvent(startTouchPos, pos));
					isSwipe = true;
				}
			}

			TriggerOnTouchMoved(pos);
			break;
		case TouchPhase.Ended:
			endTouchPos = touch.position;

			float endTouchTime = Time.time;

			TriggerOnTouchEnded(endTouchPos);

			if(!isSwipe)	{
				Vector2 dif = endTouchPos - startTouchPos;
				float magSqr = dif.sqrMagnitude;

				if(magSqr < SQR_DISTANCE_SWIPE && (endTouchTime - startTouchTime < 0.5f))	{
					TriggerOnTap(startTouchPos);
				}
			}
			break;
		}
	}

	internal void RemoveAllHandler()	{
		OnTouchBegan = null;
		OnTouchMoved = null;
		OnTouchEnded = null;
		OnTap = null;
		OnSwipe = null;
	}

	/// <summary>
	/// The handlers are static, so they are cleared here to keep old listeners from outliving this
	/// manager.
	/// </summary>
	void OnDestroy()	{
		isSwipe = false;

		RemoveAllHandler();
	}
}
