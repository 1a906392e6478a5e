/*
 * Shrinks a GUIText's font while its text is longer than seven characters. It polls every half
 * second and restores the size and offset read in Start once the text is seven characters or
 * fewer.
 */
using UnityEngine;
using System.Collections;

public class FontResizer : MonoBehaviour 
{
	int firstFontSize;
	GUIText fontText;
	Vector2 firstPixelOffset;
	int lastLength;
	bool started;

	void Awake() {
		fontText = GetComponent<GUIText>();
	}

	void Start() {
		firstFontSize = fontText.fontSize;
		firstPixelOffset = fontText.pixelOffset;
		lastLength = 0;
		StartCoroutine(CheckResize());
		started = true;
	}

	IEnumerator CheckResize() {
		while(enabled) {
			int len = fontText.text.Length;
			if(len != lastLength) {
				lastLength = len;
				if(len > 7) {
					int length = fontText.text.Length - 7;
					// Uses integer halving: a length of 10 gives 3 / 2 = 1, a ratio of 0.8, and a
					// y offset scaled by 1.04.
					float ratio = 0.9f - ((length/2) * 0.1f);
					fontText.fontSize = (int)(firstFontSize * ratio);
					Vector2 pixelOffset = firstPixelOffset;
					pixelOffset.y = pixelOffset.y * (1f + (1f-ratio)*0.2f);
					fontText.pixelOffset = pixelOffset;
				} else {
					fontText.fontSize = firstFontSize;
					fontText.pixelOffset = firstPixelOffset;
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	void OnEnable() {
		// The started flag guards against OnEnable running before Start has captured the original
		// size and offset.
		if(started)	{
			StartCoroutine(CheckResize());
		}
	}
}
