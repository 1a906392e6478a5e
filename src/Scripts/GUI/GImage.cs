/*
 * Draws one texture stretched over its bounds on Repaint, and skips the draw when the texture is
 * null.
 */
using UnityEngine;

public class GImage : GComponent {
	protected Texture image;

	public GImage(Texture image) {
		this.image = image;
	}

	public Texture Image {
		get {  return image;  }
		set {  image = value; }
	}

	protected override void DrawGUI() {
		if (Event.current.type == EventType.Repaint && image != null) {
			GUI.DrawTexture(bounding, image);
		}
	}
}
