/*
 * An image drawn with GUI.color set to a tint, white by default.
 */
using UnityEngine;

public class GImageTint : GImage {
	protected Color tintColor;

	public GImageTint(Texture image) : base(image) {
		tintColor = Color.white;
	}

	public Color TintColor {
		get {  return tintColor;  }
		set {  tintColor = value; }
	}

	protected override void DrawGUI() {
		if (Event.current.type == EventType.Repaint && image != null) {
			Color origColor = GUI.color;
			GUI.color = tintColor;
			GUI.DrawTexture(bounding, image);
			// Restores the colour so that later components are not tinted.
			GUI.color = origColor;
		}
	}
}
