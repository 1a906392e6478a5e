/*
 * A container whose children sit in content coordinates. The scroll position shifts the content
 * group, and only children that overlap the visible window are drawn. The hMin, hMax, vMin and
 * vMax flags report whether the view sits at each edge.
 */
using UnityEngine;

public class GScrollPanel : GContainer {
	protected Rect contentRect;
	protected Vector2 scrollPos = Vector2.zero;

	protected bool hMin;
	protected bool hMax;
	protected bool vMin;
	protected bool vMax;

	public GScrollPanel(Vector2 contentSize) {
		contentRect = new Rect(0f, 0f, contentSize.x, contentSize.y);
		SetScrollX(0f);
		SetScrollY(0f);
	}

	/// <summary>
	/// Clamps to the range 0 to content minus bounds. Example: content 1000 and bounds 400 give max
	/// 600, so 700 becomes 600 with hMax true, and 300 gives hMax false. A negative value becomes 0
	/// and leaves hMax as it was.
	/// </summary>
	public virtual void SetScrollX(float value) {
		if (value < 0f) {
			value = 0f;
		} else if (contentRect.width == 0f) {
			hMax = true;
		} else {
			float max = Mathf.Max(contentRect.width - bounding.width, 0f);
			if (value >= max) {
				value = max;
				hMax = true;
			} else {
				if(contentRect.width - bounding.width == 0)
				{
					hMax = true;	
				}
				else
				{
					hMax = false;					
				}

			}
		}
		hMin = value == 0f;
		scrollPos.x = value;
	}

	public float GetScrollX() {
		return scrollPos.x;
	}

	public void SetScrollY(float value) {
		if (value < 0f) {
			value = 0f;
		} else {
			float max = Mathf.Max(contentRect.height - bounding.height, 0f);
			// When the content fits (max 0), the value is forced to 0, so vMin and vMax are both
			// true.
			if (value >= max || max == 0) {
				value = max;
				vMax = true;
			} else {
				vMax = false;
			}
		}
		vMin = value == 0f;
		scrollPos.y = value;
	}

	public float GetScrollY() {
		return scrollPos.y;
	}

	protected override void DrawGUI() {
		GUI.BeginGroup(bounding);
		DrawContent();
		GUI.EndGroup();
	}

	/// <summary>
	/// The tests are strict. Example: scroll y 200 with height 300 shows content from 200 to 500. A
	/// child at top 480 and height 50 is drawn, but one at top 500 is skipped.
	/// </summary>
	protected void DrawContent() {
		float minX = scrollPos.x;
		float maxX = minX + bounding.width;
		float minY = scrollPos.y;
		float maxY = minY + bounding.height;

		Rect cBound = contentRect;
		cBound.x -= minX;
		cBound.y -= minY;
		GUI.BeginGroup(cBound);
		foreach (GComponent c in components) {
			Rect b = c.GetBounding();
			float left = b.x;
			float top = b.y;

			// Visible part has top or left between Min and Max
			// or its right or bottom edges are between Min and Max
			if ((top < maxY && top + b.height > minY) && (left < maxX && left + b.width > minX)) {
				c.Draw();
			}
		}
		GUI.EndGroup();
	}

	public override void SetBounding(Rect b) {
		base.SetBounding(b);
		// The clamp limits depend on the bounds, so the current scroll is clamped again after a
		// resize.
		SetScrollX(GetScrollX());
		SetScrollY(GetScrollY());
	}

	public Vector2 GetContentSize() {
		return new Vector2(contentRect.width, contentRect.height);
	}

	/// <summary>
	/// A new content size resets the scroll to the origin.
	/// </summary>
	public void SetContentSize(Vector2 contentSize) {
		contentRect = new Rect(0f, 0f, contentSize.x, contentSize.y);
		SetScrollX(0f);
		SetScrollY(0f);
	}
}
