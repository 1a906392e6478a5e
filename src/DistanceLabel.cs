/*
 * Builds a distance label that also shows a score multiplier: a centered text such as "3x" and
 * eight bar images. Init creates these once under the label's transform, and SetMultiplier is
 * called afterwards to update the text and to show a share of the bars.
 */
using UnityEngine;

public class DistanceLabel : GameTextLabel {

	/// <summary>
	/// Eight bar objects created in Init; SetMultiplier turns on a prefix of this array and turns
	/// off the rest.
	/// </summary>
	GameObject[] multiplierBars;
	GUIText multiplierText;
	
	public DistanceLabel(Transform parent, string name, Texture tex) : base(parent, name, tex, string.Empty) {
	}
	
	protected override void Init(string name, Texture tex, string text = "") {
		base.Init(name, tex, text);

		labelObject.AddComponent<FontResizer>();
		
		GameObject multiplierObj = new GameObject("MultiplierText");
		Transform multiplierTrans = multiplierObj.GetComponent<Transform>();
		multiplierTrans.position = new Vector3(0f, 0f, 1f);
		multiplierText = multiplierObj.AddComponent<GUIText>();
		multiplierText.anchor = TextAnchor.MiddleCenter;
		multiplierText.alignment = TextAlignment.Center;
		// The y offset of -69 + 20 lines the text up with the bars' inset, which also starts at y
		// = -69.
		multiplierText.pixelOffset = new Vector2(35f, (-69f + 20f));
		multiplierText.fontSize = 36;
		multiplierTrans.parent = labelTransform;
		
		SetGUIPosition(new Vector3(0.01f, 0.99f, 0f));
		SetInset(new Rect(0f, -tex.height, tex.width, tex.height));
		SetAnchorAlignment(TextAnchor.UpperLeft, TextAlignment.Left);
		SetTextOffset(new Vector2(190f, -12f));
		SetFontSize(30);
		
		Transform barContainer = new GameObject("MultiplierBar").GetComponent<Transform>();
		barContainer.parent = labelTransform;
		Rect barInset = new Rect(11f, -69f, 53f, 53f);
		
		// Each bar is named bar0 to bar7 and loads the texture of that same name. All bars share
		// one pixel inset, so they are drawn over each other in the same spot.
		multiplierBars = new GameObject[8];
		for(int i = 0; i < multiplierBars.Length; ++i) {
			string barName = "bar" + i;
			GameObject multiplierBarObj = new GameObject(barName);
			Transform multiplierBarTrans = multiplierBarObj.GetComponent<Transform>();
			multiplierBarTrans.parent = barContainer;
			multiplierBarTrans.localPosition = new Vector3(0f, 0f, 1f);
			GUITexture multiplierBarTex = multiplierBarObj.AddComponent<GUITexture>();
			multiplierBarTex.texture = GUIManager.LoadTexture(barName);
			multiplierBarTex.pixelInset = barInset;
			
			multiplierBars[i] = multiplierBarObj;
		}
	}
	
	internal void SetMultiplier(int m, float ratio) {
		multiplierText.text = m + "x";
		// The cast truncates. With 8 bars, ratio 0.5 shows 4 bars, 0.99 shows 7, and only 1 shows
		// all 8. Zero or a negative ratio skips the first loop and hides every bar.
		int count = (int)(ratio * multiplierBars.Length);
		
		int index = 0;
		for(; index < count; ++index) {
			multiplierBars[index].SetActive(true);
		}
		for(; index < multiplierBars.Length; ++index) {
			multiplierBars[index].SetActive(false);
		}
	}
}
