/*
 * Contract for GUI elements that can be enabled or disabled and repositioned.
 */
using UnityEngine;

public interface MovableGUI {

	void SetEnabled(bool enabled);
	void SetGUIPosition(Vector3 pos);
	Vector3 GetGUIPosition();
}
