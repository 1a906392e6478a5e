/*
 * Generic lazy singleton for components.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
	protected static T instance;

	public static T Instance {
		get {
			// The first access finds an existing T in the scene, or else creates a new GameObject
			// holding one.
			if (instance == null) {
				instance = (T) FindObjectOfType(typeof(T));
				if (instance == null) {
					instance = new GameObject().AddComponent<T>();
				}
			}
			return instance;
		}
	}

	public void DestroyInstance () {
		// Clears the cached reference first, so the next Instance access finds or creates a fresh
		// one.
		instance = null;
		Destroy (gameObject);
	}
}
