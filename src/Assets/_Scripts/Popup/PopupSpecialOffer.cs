/*
 * Builds a special-offer popup from a prefab in Resources, attaches it under the given parent, and
 * caches the text and texture components of its Item, Effect and Price children. The popup starts
 * hidden. The public ShowSpecialOffer records the offer item, builds the name and coin-price
 * strings, and passes them to a private overload that fills the cached components and activates
 * the popup. AddChild moves buttons into the popup.
 */
using System;
using UnityEngine;

public class PopupSpecialOffer
{
	private GameObject popupObject;

	private Transform popupTransform;

	private GUIText itemText;
	private GUITexture itemTexture;
	private GUIText itemEffectText;

	private GUIText priceText;

	public PopupSpecialOffer(Transform parent)
	{
		popupObject = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PopupSpecialOffer")) as GameObject;
		popupTransform = popupObject.transform;
		popupTransform.parent = parent;
		// The Item child carries both the name text and the icon texture.
		Transform transform = popupTransform.Find("Item");
		itemText = transform.GetComponent<GUIText>();
		itemTexture = transform.GetComponent<GUITexture>();
		itemEffectText = popupTransform.Find("Effect").GetComponent<GUIText>();
		priceText = popupTransform.Find("Price").GetComponent<GUIText>();
		SetVisible(false);
	}

	private void SetVisible(bool visible)
	{
		popupObject.SetActive(visible);
	}

	public OfferItem Item
	{
		get;
		private set;
	}

	public void Hide()
	{
		SetVisible(false);
	}

	public bool IsVisible()
	{
		return popupObject.activeSelf;
	}

	public void ShowSpecialOffer(OfferItem item, Texture itemTex, string effect = "", int itemLeft = 0)
	{
		Item = item;
		ShowSpecialOffer("Try " + item.GetItemName(), "only " + GUIManager.FormatNumber(item.price) + " Coins!", itemTex, effect, itemLeft);
	}

	private void ShowSpecialOffer(string itemName, string price, Texture itemTex, string effect, int itemLeft)
	{
		// For example, itemLeft 3 turns "Try X" into "Try X (3 left)"; zero or negative adds
		// nothing.
		if (itemLeft > 0)
		{
			itemName += " (" + itemLeft + " left)";
		}
		itemText.text = itemName;
		itemTexture.texture = itemTex;
		itemEffectText.text = effect;
		priceText.text = price;
		SetVisible(true);
	}

	public void AddChild(GameButton button)
	{
		Transform transform = button.GetTransform();
		Vector3 position = transform.position;
		transform.parent = popupTransform;
		// The button's former world position becomes its offset relative to the popup.
		transform.localPosition = position;
	}
}
