/*
 * Wraps one instantiated information popup made of a title, a body line and a confirm button. The
 * constructor loads the PopupInfo prefab from Resources, parents it, finds the text and button
 * children, and attaches the caller's handler to the button. Show fills both texts and enables
 * touch before it activates the object, and Hide disables touch and deactivates it. Show(int)
 * takes its texts from the template arrays, using one of the code constants as the index.
 */
using UnityEngine;

public class PopupInfo {

	public const int NETWORK_ERROR = 0;
	public const int PURCHASE_SUCCESS = 1;
	public const int PURCHASE_FAILED = 2;
	public const int IAP_FAILED = 3;
	
	public const int SUBMIT_SCORE_SUCCESS = 4;
	
	public const int SUBMIT_SCORE_FAILED = 5;
		
	/// <summary>
	/// Runs parallel to templateInfos. Both arrays are indexed by the constants above, so a new
	/// code needs an entry in each.
	/// </summary>
	private static readonly string[] templateTitles = new string[]
		{
				"Network Error!",
				"\nPurchase Success!",
				"Purchase Failed!",
				"\nPurchase Failed!",
				
				"\nSubmission Success!",
				"\nSubmission Failed!"
		};
	
	private static readonly string[] templateInfos = new string[]
		{
				"Unable to connect to server.",
				string.Empty,
				"You don't have enough coins.",
				string.Empty,
				
				string.Empty,
				string.Empty
		};
		
	private GameObject popupObject;
	private Transform popupTransform;

	private GUIText titleText;
	private GUIText infoText;

	private GameButton confirmButton;

	public PopupInfo(Transform parent, AudioClip buttonSFX, GameButton.OnActionEvent handler)
	{
		popupObject = (GameObject) Object.Instantiate(Resources.Load("Prefabs/PopupInfo"));
		popupTransform = popupObject.transform;
		popupTransform.parent = parent;

		Transform titleTransform = popupTransform.Find("Title");
		titleText = titleTransform.GetComponent<GUIText>();
		// The Info text is a child of Title, not of the popup root.
		infoText = titleTransform.Find("Info").GetComponent<GUIText>();

		confirmButton = new GameButton(popupTransform.Find("Confirm Button").gameObject, 
			GUIManager.LoadTexture("Buttons/okPressed"),
			buttonSFX);
		confirmButton.AddActionListener(handler);
	}

	public void Show(string title, string info)
	{
		titleText.text = title;
		infoText.text = info;

		confirmButton.SetTouchEnabled(true);
		popupObject.SetActive(true);
	}

	public void Show(int infoType)
	{
		// infoType must be from 0 to 5, the indices both template arrays hold.
		Show (templateTitles[infoType], templateInfos[infoType]);
	}

	public void Hide()
	{
		confirmButton.SetTouchEnabled(false);
		popupObject.SetActive(false);
	}
	
	public bool IsVisible()
	{
		return popupObject.activeSelf;
	}
}
