/*
 * Draws a button as a base texture, an icon and an overlay that stretches toward a wider, flatter
 * rectangle and back, each leg lasting one second. On click it runs the button's action and shows
 * a particle effect at the button's screen centre.
 */
using UnityEngine;

public class MenuButton : GButton {

	private Texture baseTex;
	private Texture overlayTex;
	private Rect clickBounding;
	private float elapsedTime;
	private Rect overlayRect;
	private Rect targetRect;
	private bool flagAnim = true;
	
	public MenuButton(Texture baseTexture, Texture iconTexture, Texture overlayTexture, AudioClip pressedSFX = null) : base(iconTexture, pressedSFX) {
		baseTex = baseTexture;
		overlayTex = overlayTexture;
        if (this.pressedSFX == null)
        {
			this.pressedSFX = GUIManager.ButtonClickSFX;
        }
	}

	/// <summary>
	/// The overlay animation advances only on Repaint, so elapsedTime grows once per painted frame,
	/// while the click test runs for every event.
	/// </summary>
	protected override void DrawGUI() {
		if (Event.current.type == EventType.Repaint) {
			if (flagAnim) {
				elapsedTime += Time.deltaTime;
				if (elapsedTime < 1) {
					overlayRect = GameUtils.Lerp(bounding, targetRect, elapsedTime);
				} else {
					elapsedTime = 0;
					flagAnim = false;
				}
			} else {
				elapsedTime += Time.deltaTime;
				if (elapsedTime < 1) {
					overlayRect = GameUtils.Lerp(targetRect, bounding, elapsedTime);
				} else {
					elapsedTime = 0;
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

		if (GUI.Button(clickBounding, string.Empty, GUIStyle.none)) {
			DoAction();
			Vector2 pos = CenterPos;
			pos.y = Screen.height-pos.y;
			UIParticle.Show(pos);
		}
	}

	/// <summary>
	/// The overlay target with UIScale 2 is 20 wider and 10 further left, and 10 lower and 20
	/// shorter, so it stays centred on the button. The click area is reset to b as well.
	/// </summary>
	public override void SetBounding (Rect b)
	{
		base.SetBounding(b);
		clickBounding = b;
		float extraWidth = 10 * DisplayManager.UIScale;
		float gapWidth = -extraWidth / 2;
		float gapHeight = -extraWidth;
		float gapHeight2 = -gapWidth;
		overlayRect = bounding;
		targetRect = overlayRect;
		targetRect.x += gapWidth;
		targetRect.y += gapHeight2;
		targetRect.width += extraWidth;
		targetRect.height += gapHeight;
	}

	public void SetClickBounding(Rect b) {
		clickBounding = b;
	}

	/// <summary>
	/// Button centre in screen pixels: the button's own bounds are offset and scaled, then every
	/// parent container's origin is added after scaling, and finally half the scaled size.
	/// </summary>
	public Vector2 CenterPos {
		get {
			float uiScale = GameGUI.UIScale;
			Vector3 offset = GameGUI.PosOffset;

			Rect myRect = bounding;
			myRect.x += offset.x;
			myRect.y += offset.y;
			
			myRect.x *= uiScale;
			myRect.y *= uiScale;
			
			myRect.width *= uiScale;
			myRect.height *= uiScale;
			
			for (GContainer p=parent;p!=null;p=p.Parent) {
				Rect b = p.GetBounding();
				myRect.x += b.x * uiScale;
				myRect.y += b.y * uiScale;
			}
			
			myRect.x += 0.5f * myRect.width;
			myRect.y += 0.5f * myRect.height;
			return new Vector2(myRect.x, myRect.y);
		}
	}
}
