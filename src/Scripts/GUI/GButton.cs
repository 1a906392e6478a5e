/*
 * An icon texture covered by an invisible GUI.Button. A click calls the handler when the button is
 * enabled and plays the press sound.
 */
using UnityEngine;

public class GButton : GComponent {
	protected System.Action<GButton> handler = null;
	protected bool enabled;
	protected AudioClip pressedSFX;
	protected Texture iconTex;

	public GButton(Texture iconTexture, AudioClip pressedSFX = null) {
		iconTex = iconTexture;
		handler = null;
		this.pressedSFX = pressedSFX;
		enabled = true;
	}

	/* Delegate method should be like
	 * void MyHandler(GButton source)
	 * {}
	 */
	public System.Action<GButton> OnPressed { set { handler = value; } }

	public bool Enabled {
		get {  return enabled;  }
		set {  enabled = value; }
	}

	public Texture Icon { set {  iconTex = value; } }

	protected override void DrawGUI() {
		if (Event.current.type == EventType.Repaint) {
			GUI.DrawTexture(bounding, iconTex);
		}

		// An empty label with GUIStyle.none gives a click area with no visuals of its own.
		if (GUI.Button(bounding, string.Empty, GUIStyle.none)) {
			DoAction();
		}
	}

	/// <summary>
	/// The sound depends only on pressedSFX being set, not on Enabled.
	/// </summary>
	protected virtual void DoAction() {
		if (handler != null && enabled) {
			handler(this);
		}

		if (pressedSFX != null) {
			SoundManager.Instance.PlaySFX(pressedSFX);
		}
	}
}
