/*
 * A round menu button that draws a base texture, an icon and an overlay whose rectangle swings
 * between the button bounds and a shifted target rectangle, one direction per second. SetBounding
 * works out that target, and DrawGUI moves the overlay on repaint events using real time. On a
 * click, DrawGUI runs the button action and shows a particle at CenterPos, with y flipped to count
 * from the bottom of the screen.
 */
using UnityEngine;

public class MenuButtonPause : GButton {
	Texture baseTex;
	Texture overlayTex;

	float lastTime;
	float elapsedTime;
	
	Rect overlayRect;
	Rect targetRect;

	public MenuButtonPause(Texture baseTexture, Texture iconTexture, 
		Texture overlayTexture, AudioClip pressedSFX = null) : base (iconTexture, pressedSFX) {
		baseTex = baseTexture;
		overlayTex = overlayTexture;
		if (this.pressedSFX == null) {
			this.pressedSFX = GUIManager.ButtonClickSFX;
		}
	}

	bool flagAnim = true;
	protected override void DrawGUI() {
		if (Event.current.type == EventType.Repaint) {
			float curr = Time.realtimeSinceStartup;
			float delta = curr-lastTime;
			lastTime = curr;
			// A gap of more than one second between repaints, such as a long stall, counts as zero
			// so the overlay does not jump.
			if (delta > 1f) delta = 0f;

			if (flagAnim) {
				elapsedTime += delta;
				if (elapsedTime < 1f) {
					overlayRect = GameUtils.Lerp(bounding, targetRect, elapsedTime);
				} else {
					elapsedTime = 0f;
					flagAnim = false;
				}
			} else {
				elapsedTime += delta;
				if (elapsedTime < 1f) {
					overlayRect = GameUtils.Lerp(targetRect, bounding, elapsedTime);
				} else {
					elapsedTime = 0f;
					flagAnim = true;
				}
			}
			if (baseTex != null) {
				GUI.DrawTexture(bounding, baseTex);
			}
			if (iconTex != null) {
				GUI.DrawTexture(bounding, iconTex);
			}
			GUI.DrawTexture(overlayRect, overlayTex);
		}
		
		if (GUI.Button(bounding, string.Empty, GUIStyle.none)) {
			DoAction();

			Vector2 p = CenterPos;
			p.y = Screen.height - p.y;
			UIParticle.Show(p);
		}
	}

	// override anim
	public override void SetBounding(Rect b) {
		base.SetBounding(b);
		
		// With UIScale 1, w is 10, so the target moves x by -5 and y by +5, grows 10 wider and
		// shrinks 10 shorter.
		float w = 10f * DisplayManager.UIScale;
		float h = w;
		float x, y;
		x = -w/2;
		y = -x;
		float w2 = w;
		float h2 = -h;

		overlayRect = bounding;
		targetRect = overlayRect;
		targetRect.x += x;
		targetRect.y += y;
		targetRect.width += w2;
		targetRect.height += h2;
	}

	public Vector2 CenterPos {
		get {
			// Scales the bounds to screen pixels, adds the scaled parent offset, then moves to the
			// centre of the scaled rectangle.
			float dm = DisplayManager.UIScale;
			Rect b = bounding;
			b.x *= dm;
			b.y *= dm;
			b.width *= dm;
			b.height *= dm;
			if (parent != null) {
				Rect parentB = parent.GetBounding();
				b.x += parentB.x * dm;
				b.y += parentB.y * dm;
			}
			b.x += 0.5f * b.width;
			b.y += 0.5f * b.height;
			return new Vector2(b.x, b.y);
		}
	}
}
