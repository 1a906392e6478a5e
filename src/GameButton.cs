/*
 * An image button driven by touch, drawn with a GUITexture on a GameObject that is either created
 * by Init or taken from an existing object. While touch is enabled it listens to TouchManager's
 * static began, moved and ended events. A touch that starts inside the texture marks the button
 * clicked, plays the click sound and shows the pressed texture. Dragging swaps between the pressed
 * and normal textures, and releasing inside calls the OnAction listeners. SetEnabled, SetPressed
 * and Disable all go through SetTouchEnabled, which keeps the enabled flag and the subscriptions
 * in step.
 */
using UnityEngine;

public class GameButton : MovableGUI {
    private const int SFX_CHANNEL = 1;
	private AudioClip clickSFX;
	private GameObject buttonObject;
	private Transform buttonTransform;
	private GUITexture buttonTexture;
	private Texture textureNormal;
	private Texture texturePressed;
	private bool clicked;
	private bool enabled;
	private Texture textureDisable;

	public GameButton(Transform parent, string name, 
						Texture texNormal, Texture texPressed, 
						AudioClip sfx) {
		Init(name, texNormal, texPressed);
		// Init has already built the object, so the parent is set afterwards; a null parent leaves
		// it at the scene root.
		buttonTransform.parent = parent;
		SetEnabled(true);
		clickSFX = sfx;
	}

	public GameButton(string name, Texture texNormal, Texture texPressed)
		: this(null, name, texNormal, texPressed, null) {
	}

	/// <summary>
	/// Wraps an object that already has a GUITexture; its current texture becomes the normal one.
	/// </summary>
	public GameButton(GameObject obj, Texture texPressed, AudioClip sfx) {
		buttonObject = obj;
		buttonTransform = buttonObject.GetComponent<Transform>();
		buttonTexture = buttonObject.GetComponent<GUITexture>();
		textureNormal = buttonTexture.texture;
		texturePressed = texPressed;
		SetEnabled(true);
		clickSFX = sfx;
	}
    
	public void Init(string name, Texture texNormal, Texture texPressed) {
		textureNormal = texNormal;
		texturePressed = texPressed;
		
		buttonObject = CreateGUIObject(name);
		buttonTransform = buttonObject.GetComponent<Transform>();
		buttonTexture = CreateTextureButton(buttonObject, textureNormal);
	}

	private static GameObject CreateGUIObject(string name) {
		GameObject obj = new GameObject(name);
		Transform trans = obj.transform;
		// The object starts at the origin with zero scale, so its placement comes from
		// SetGUIPosition and SetInset.
		trans.localScale = Vector3.zero;
		trans.position = Vector3.zero;
		return obj;
	}

	private static GUITexture CreateTextureButton(GameObject guiObject, Texture tex) {
		GUITexture texture = guiObject.AddComponent<GUITexture>();
		texture.texture = tex;
		return texture;
	}
    
	public void SetGUIPosition(Vector3 pos) {
		buttonTransform.position = pos;
	}
	
	public void SetInset(Rect inset) {
		buttonTexture.pixelInset = inset;		
	}
		
	public void SetEnabled(bool enabled) {
		SetTouchEnabled(enabled);
		buttonObject.SetActive(enabled);
	}

	private void OnTouchBegan(Vector2 pos) {
		// The handlers also do nothing while the object or any of its parents is inactive.
		if (!enabled || !buttonObject.activeInHierarchy)
			return;
		
		// clicked records whether this press began on the button; a miss clears it and restores
		// the normal look.
		clicked = buttonTexture.HitTest(new Vector3(pos.x, pos.y));
		if (clicked) {
			if (clickSFX != null)
				SoundManager.Instance.PlaySFX(clickSFX, SFX_CHANNEL);
			buttonTexture.texture = texturePressed;
		}
		else {
			buttonTexture.texture = textureNormal;
		}
	}
	
	
	private void OnTouchMoved(Vector2 pos) {
		if (!enabled || !buttonObject.activeInHierarchy)
			return;
				
		// Only a press that began inside is tracked, so dragging out shows the normal texture and
		// dragging back in shows the pressed one again.
		if (clicked) {
			if (buttonTexture.HitTest(new Vector3(pos.x, pos.y)))
				buttonTexture.texture = texturePressed;
			else
				buttonTexture.texture = textureNormal;
		}
	}
	
	private void OnTouchEnded(Vector2 pos) {
		if (!enabled || !buttonObject.activeInHierarchy)
			return;
				
		// Release always restores the normal look. The action fires only when the touch both began
		// and ended inside, so press inside, drag out and release gives no action.
		buttonTexture.texture = textureNormal;
		if (clicked) {
			clicked = false;
			if (buttonTexture.HitTest(new Vector3(pos.x, pos.y)) && OnAction != null) {
				OnAction(this);
			}
		}
	}
	
	public delegate void OnActionEvent(GameButton button);

    private event OnActionEvent OnAction;
    
	public void AddActionListener(OnActionEvent listener) {
		OnAction += listener;
	}
	
	public void RemoveActionListener(OnActionEvent listener) {
		OnAction -= listener;
	}
	
	public void RemoveAllActionListener() {
		OnAction = null;
	}

	public void SetTouchEnabled(bool enabled) {
		// The early return keeps each handler subscribed at most once. Because the field starts
		// false, the constructors' SetEnabled(true) does the first subscription.
		if (this.enabled == enabled)
			return;
		
		this.enabled = enabled;
		if (enabled) {
			TouchManager.OnTouchBegan += OnTouchBegan;
			TouchManager.OnTouchMoved += OnTouchMoved;
			TouchManager.OnTouchEnded += OnTouchEnded;
		}
		else {
			TouchManager.OnTouchBegan -= OnTouchBegan;
			TouchManager.OnTouchMoved -= OnTouchMoved;
			TouchManager.OnTouchEnded -= OnTouchEnded;
		}
	}
	
	public Transform GetTransform() {
		return buttonTransform;
	}
	
	public void SetTexture(Texture normal, Texture pressed) {
		textureNormal = normal;
		texturePressed = pressed;
		buttonTexture.texture = normal;
	}
	
	public bool IsActive() {
		return buttonObject.activeSelf;
	}

	public bool Contains(Vector2 pos) {
		return buttonTexture.HitTest(new Vector3(pos.x, pos.y));
	}
	
	public Vector3 GetGUIPosition() {
		return buttonTransform.position;
	}
	
	public Rect GetInset() {
		return buttonTexture.pixelInset;
	}
	
	public void SetPressed(bool flag) {
		if (flag)
			buttonTexture.texture = texturePressed;
		else
			buttonTexture.texture = textureNormal;
		// Unlike SetEnabled, this keeps the object visible and only stops touch handling.
		SetTouchEnabled(!flag);
	}
	
	public void Disable(bool flag) {
		// textureDisable comes from SetDisableTexture.
		if (flag)
			buttonTexture.texture = textureDisable;
		else
			buttonTexture.texture = textureNormal;
		SetTouchEnabled(!flag);
	}
	
	public void SetDisableTexture(Texture tex) {
		textureDisable = tex;
	}

}
