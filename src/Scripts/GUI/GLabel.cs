/*
 * Draws plain text over its bounds, only on Repaint.
 */
using UnityEngine;

public class GLabel : GComponent {
	protected string text;
	protected GUIStyle style;

	public GLabel(string text, GUIStyle style=null) {
		this.text = text;
		// A null style falls back to the shared default label style.
		this.style = (style == null) ? GUIManager.DefaultLabelStyle : style;
	}

	public string Text {
		get {  return text;  }
		set {  text = value; }
	}

	public GUIStyle Style {
		get {  return style;  }
		set {  style = value; }
	}

	protected override void DrawGUI() {
		if (Event.current.type == EventType.Repaint) {			
			GUI.Label(bounding, text, style);
		}
	}
}
