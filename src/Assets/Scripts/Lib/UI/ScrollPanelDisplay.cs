/*
 * Horizontal scroll panel that enlarges components whose centers lie near the middle of the view.
 * Each SetScrollX call resizes every component from its distance to the view center. CScrollToX
 * drives SetScrollX frame by frame, sharing its state fields with Reset.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 展示用的滚动面板，支持缩放。
/// </summary>
class ScrollPanelDisplay : GScrollPanel
{
	int minSize;
	
	int maxSize;
	
	int dSize;
	
	int resizeDistance;

	int scrollSpeed;
	
	float heightScale;
	
	bool scrolling;
	
	float startScrollX;
	
	float elapsedTime;

	float dur;

	float mod;

	float target;
	
	public ScrollPanelDisplay(Vector2 contentSize) : base(contentSize)
	{
	}
	
	public float MinScale
	{
		set 
		{
			// Height is width times this, so a MinScale of 2 makes items half as tall as wide.
			heightScale = 1f / value;
		}
	}

	public int MinSize
	{
		set 
		{
			minSize = value;
			
			// dSize is recomputed in both setters, so MinSize and MaxSize may be set in either
			// order.
			dSize = maxSize - minSize;
		}
	}

	public int MaxSize
	{
		set 
		{
			maxSize = value;
			
			dSize = maxSize - minSize;
		}
	}

	public int ResizeDistance
	{
		set 
		{
			resizeDistance = value;
		}
	}

	public int ScrollSpeed
	{
		set 
		{
			scrollSpeed = value;
		}
	}
	
	public override void SetScrollX(float value)
	{
		base.SetScrollX(value);

		float xCenter = scrollPos.x + bounding.width / 2;
		
		float left = xCenter - resizeDistance;
		
		float right = xCenter + resizeDistance;
		
		foreach (GComponent comp in components)
		{
			var compBounding = comp.GetBounding();

			// Components narrower than minSize are left untouched.
			if(compBounding.width >= minSize)
			{
				float x = compBounding.x + compBounding.width / 2;

				if(x > left && x < right)
				{
					// Width falls linearly with distance: with minSize 100, maxSize 200 and
					// resizeDistance 300, a component 150 from center gets 150.
					float nW = minSize + dSize * (1f - Mathf.Abs(xCenter - x) / resizeDistance);

					if(nW > maxSize)
					{
						nW = maxSize;
					}

					float nH = nW * heightScale;

					// Shifting by half the size change keeps the component's center fixed.
					compBounding.x -= (nW - compBounding.width) / 2;
					compBounding.y -= (nH - compBounding.height) / 2;
					
					compBounding.width = nW;
					compBounding.height = nH;
					
					comp.SetBounding(compBounding);
				}
				else if(compBounding.width != minSize)
				{
					float nH = minSize * heightScale;

					compBounding.x -= (minSize - compBounding.width) / 2;
					compBounding.y -= (nH - compBounding.height) / 2;

					compBounding.width = minSize;
					compBounding.height = nH;
					
					comp.SetBounding(compBounding);
				}
			}
		}
	}
	
	public IEnumerator CScrollToX(float value)
	{
		startScrollX = scrollPos.x;

		target = value;

		elapsedTime = 0;

		dur = Mathf.Abs(value - startScrollX) / scrollSpeed;

		mod = 1f / dur;

		// A call made while a scroll runs only replaces the shared start, target and timing
		// fields, and the running loop then follows them.
		if(scrolling) yield break;
		
		scrolling = true;
		
		while(scrolling && elapsedTime < dur)
		{
			yield return null;
			
			elapsedTime += Time.deltaTime;
			
			var t = elapsedTime * mod;
			
			SetScrollX(Mathf.Lerp(startScrollX, target, t));
		}
		
		scrolling = false;
	}

	public void Reset()
	{
		if(scrolling)
		{
			scrolling = false;
		}
	}
}
