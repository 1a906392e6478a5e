/*
 * The base of the GUI tree. Draw skips hidden components and otherwise calls the subclass DrawGUI.
 * The bounding rect is in the parent's group coordinates.
 */
using UnityEngine;

public abstract class GComponent {
	protected bool visible;
	protected Rect bounding;
	protected GContainer parent;

	public GComponent() {
		visible = true;
	}

	public bool Visible {
		get {  return visible;  }
		set {
			if (visible != value) {
				visible = value;
			}
		}
	}

	public virtual GContainer Parent {
		get {  return parent;  }
		set {  parent =  value;}
	}

	public void Draw() {
		if (!visible) {
			return;
		}
		DrawGUI();
	}

	protected abstract void DrawGUI();

	public Rect GetBounding() {
		return bounding;
	}

	/// <summary>
	/// Virtual so that subclasses can redo their layout when their size changes.
	/// </summary>
	public virtual void SetBounding(Rect b) {
		bounding = b;
	}

	public void SetBounding (float left, float top, float width, float height)
	{
		SetBounding (new Rect (left, top, width, height));
	}
}
