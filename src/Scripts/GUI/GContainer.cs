/*
 * Holds child components, sets itself as their parent, and draws them inside a group at its own
 * bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class GContainer : GComponent {
	protected List<GComponent> components;

	public GContainer() {
		components = new List<GComponent>();
	}

	public virtual void Add(GComponent c) {
		components.Add(c);
		c.Parent = this;
	}

	/// <summary>
	/// Parent links are cleared before the list is emptied, so removed children do not point back
	/// here.
	/// </summary>
	public void RemoveAll() {
		foreach (GComponent c in components) {
			c.Parent = null;
		}
		components.Clear();
	}

	protected override void DrawGUI() {
		GUI.BeginGroup(bounding);
		foreach (GComponent c in components) {
			c.Draw();
		}
		GUI.EndGroup();
	}
}
