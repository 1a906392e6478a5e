/*
 * Keeps its GameObject alive across scene loads.
 */
using UnityEngine;

public class UIManager : MonoBehaviour	{
	void Awake()	{
		DontDestroyOnLoad (gameObject);
	}
}
