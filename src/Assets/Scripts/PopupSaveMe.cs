/*
 * Drives a save-me popup built from a prefab the caller supplies. It shows the diamond cost, the
 * diamonds owned, a shrinking timer bar and an NGameButton. The timer bar works by narrowing the
 * width of the GUITexture's pixelInset from a full width captured at construction. The popup
 * starts hidden. ShowSaveMeUI fills the texts, restores the full bar and shows it, and SetVisible
 * keeps the button's touch state matched to visibility.
 */
using UnityEngine;

public class PopupSaveMe
{
	private GameObject popupObject;
	private Transform popupTransform;

	private GUIText diamondsText;
	private GUIText hasDiamondsText;

	private GUITexture timerTexture;
	private Rect timerRect;
	private Rect currentRect;
	private float widthMax;

	private NGameButton saveMeButton;
	
	public PopupSaveMe(Transform parent, Object prefab)
	{
		popupObject = (GameObject) Object.Instantiate(prefab);
		popupTransform = popupObject.transform;
		popupTransform.parent = parent;

		diamondsText = popupTransform.Find("Diamond Text").GetComponent<GUIText>();
		hasDiamondsText = popupTransform.Find("HasDiamond Text").GetComponent<GUIText>();

		timerTexture = popupTransform.Find("Save Timer").GetComponent<GUITexture>();
		// timerRect keeps the full-size inset for resets, and currentRect is the working copy
		// whose width SetTimer changes.
		timerRect = timerTexture.pixelInset;
		currentRect = timerRect;
		widthMax = timerRect.width;
		
		saveMeButton = popupTransform.Find("SaveMeButton").GetComponent<NGameButton>();

		SetVisible(false);
	}

	public void SetVisible(bool visible)
	{
		popupObject.SetActive(visible);
		saveMeButton.SetTouchEnabled(visible);
	}
	
	public bool IsVisible()
	{
		return popupObject.activeSelf;
	}

	public void ShowSaveMeUI(int diamonds, int hasDiamonds)
	{
		diamondsText.text = "x " + diamonds;
		hasDiamondsText.text = "You have " + hasDiamonds;
		timerTexture.pixelInset = timerRect;
		
		SetVisible(true);
	}
	
	public void UpdateDiamonds(int hasDiamonds) 
	{
		hasDiamondsText.text = "You have " + hasDiamonds;
	}

	public void AddChild(GameButton button)
	{
		Transform t = button.GetTransform();
		Vector3 orig = t.position;
		t.parent = popupTransform;
		// The button's former world position is reused as its local position under the popup.
		t.localPosition = orig;
	}

	public void SetTimer(float ratio)
	{
		// Only the width changes, so the bar shrinks from the right and keeps its left edge. For
		// example, a full width of 200 and a ratio of 0.25 give 50 pixels.
		currentRect.width = ratio * widthMax;
		timerTexture.pixelInset = currentRect;
	}
	
	public void UpdateInset() 
	{
		// Takes the texture's current inset as the new full size. Calling this while the bar is
		// shortened would make the shortened width the new maximum.
		timerRect = timerTexture.pixelInset;
		currentRect = timerRect;
		timerTexture.pixelInset = currentRect;
		widthMax = timerRect.width;
		
		saveMeButton.UpdateInset();
	}

	public NGameButton SaveMeButton 
	{
		get {
			return saveMeButton;
		}
	}
}
