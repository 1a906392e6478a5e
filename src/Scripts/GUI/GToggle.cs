/*
 * A button that flips between on and off textures, shown through an inner GImageLabel with text. A
 * click flips Value, fires OnToggleChanged, then runs the base handler and sound. It starts on and
 * uses the shared click sound when none is given.
 */
using UnityEngine;
using System;

public class GToggle : GButton {
	public Action<bool> OnToggleChanged;

	private GImageLabel label;
	private Texture onTex;
	private Texture offTex;
	bool on;

	public GToggle(Texture onTexture, Texture offTexture, string text,
				   GUIStyle labelStyle = null, AudioClip pressedSFX = null)
		: base(onTexture, pressedSFX) {
		onTex = onTexture;
		offTex = offTexture;
		label = new GImageLabel(onTex, text, labelStyle);

		if (this.pressedSFX == null) {
			this.pressedSFX = GUIManager.ButtonClickSFX;
		}

		on = true;
	}

	public bool Value {
		get {  return on;  }
		// The event fires only on a real change, including changes made from code.
		set {
			if (on != value) {
				on = value;

				label.Image = (on) ? onTex : offTex;

				if (OnToggleChanged != null) {
					OnToggleChanged(on);
				}
			}
		}
	}

	public string Text {
		set {  label.Text = value;  }
	}

	public void SetTextOffset(float x, float y) {
		label.SetTextOffset(x, y);
	}

	protected override void DrawGUI() {
		// The label is for display only, so it is drawn on Repaint. The invisible button over it
		// handles the clicks.
		if (Event.current.type == EventType.Repaint) {
			label.Draw();
		}

		if (GUI.Button(bounding, string.Empty, GUIStyle.none)) {
			DoAction();
		}
	}

	public override void SetBounding(Rect b) {
		base.SetBounding(b);
		// The label gets the same rect, so its image is sized again for the new bounds.
		label.SetBounding(b);
	}

	protected override void DoAction() {
		if (enabled) {
			// The value flips before the base handler runs, so the handler sees the new Value.
			Value = !Value; // Toggle
		}
		base.DoAction();
	}
}
