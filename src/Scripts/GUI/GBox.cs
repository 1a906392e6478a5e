/*
 * A container that paints a background texture over its bounds, then draws its children inside a
 * GUI group, so child rects are relative to the box's top-left.
 */
using UnityEngine;

public class GBox : GContainer {
	protected Texture boxTex;

	public GBox(Texture boxTexture) {
		boxTex = boxTexture;
	}

	public Texture Image {
		get {  return boxTex;  }
		set {  boxTex = value; }
	}

	protected override void DrawGUI() {
		// The texture is painted only on Repaint. Children are drawn for every event so they still
		// receive input.
		if (Event.current.type == EventType.Repaint) {
			GUI.DrawTexture(bounding, boxTex);
		}

		GUI.BeginGroup(bounding);
		foreach (GComponent c in components) {
			c.Draw();
		}
		GUI.EndGroup();
	}
}
