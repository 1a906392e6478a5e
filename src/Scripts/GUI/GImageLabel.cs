/*
 * A label with an image at its left. The text rect takes the remaining width, moved by a text
 * offset.
 */
using UnityEngine;

public class GImageLabel : GLabel {
	protected Texture image;
	protected Rect imageRect;
	protected Rect textRect;
	protected float offsetX;
	protected float offsetY;

	public GImageLabel(Texture image, string text="", GUIStyle style=null)
		: base(text, style) {
		this.image = image;
		offsetX = 0f;
		offsetY = 0f;
		// Bounding is still zero at this point, so the image rect gets 0 width. SetBounding runs
		// this setter again to size it.
		Image = image;
	}

	public override void SetBounding(Rect b) {
		base.SetBounding(b);
		Image = image;
	}

	public Texture Image {
		get {
			return image;
		}
		// The width check wins. Example: bounds 100x40 with a 64x64 image gives no width scaling,
		// then ratio=40/64=0.625, so the image is 40x40 and the text starts at x=40+offsetX. When
		// both sides overflow, only the width ratio is used.
		set {
			image = value;
			if (value != null) {
				float iWidth = image.width;
				float iHeight = image.height;

				float ratio = 1f;
				if (bounding.width < iWidth) {
					ratio = bounding.width / iWidth;
				} else if (bounding.height < iHeight) {
					ratio = bounding.height / iHeight;
				}

				iWidth *= ratio;
				iHeight *= ratio;
				imageRect = new Rect(0f, 0f, iWidth, iHeight);
			} else {
				imageRect = new Rect(0f, 0f, 0f, 0f);
			}

			textRect = new Rect(imageRect.width + offsetX, offsetY, bounding.width - imageRect.width - offsetX, bounding.height);
		}
	}

	public void SetTextOffset(float x, float y) {
		offsetX = x;
		offsetY = y;
		textRect = new Rect(imageRect.width + offsetX, offsetY, bounding.width - imageRect.width - offsetX, bounding.height);
	}

	protected override void DrawGUI() {
		GUI.BeginGroup(bounding);
		if (image != null) {
			GUI.DrawTexture(imageRect, image);
		}
		if (!string.IsNullOrEmpty(text)) {
			GUI.Label(textRect, text, style);
		}
		GUI.EndGroup();
	}
}
