/*
 * Hosts one current IScreen and draws it in OnGUI through a shared scaled and offset GUI matrix,
 * with an optional popup or IAP screen drawn on top over a translucent dark layer. Awake works out
 * the scale and offset from the screen size and orientation, builds the dark texture and links the
 * popup's close event. Setting GUIScreen swaps screens and starts a coroutine that slides the
 * matrix in from above. The show calls enable the component, and the close paths disable it when
 * no screen is left, so OnGUI stops running. Each close callback is cleared before it is invoked,
 * so it may open another popup.
 */
using UnityEngine;
using System;
using System.Collections;

internal class GameGUI : MonoBehaviour {
	private const float DEFAULT_SCREEN_SIZE = 800f;

	/// <summary>
	/// Written by the slide-in coroutines and read in DrawGUI. After an animation it always ends at
	/// posOffset with uiScale.
	/// </summary>
	private static Matrix4x4 guiMatrix;

	public GameGUI() { }

	private IScreen screen;
	public IScreen GUIScreen {
		get { return screen; }
		// The old screen gets Exit before it is replaced. A null value disables the component so
		// OnGUI stops. A non-null value gets Enter and then the slide-in.
		set {
			if (screen != null) {
				screen.Exit();
			}
			screen = value;
			enabled = screen != null;
			if (enabled) {
				screen.Enter();
				EnterFromTop();
			}
		}
	}

	/* Scale factor of the UI (x and y are equal). Used to calculate where should UI elements
	 * placed on screen.
	 */
	private static Vector3 uiScale;

    public static float UIScale{
        get {
            return uiScale.x;
        }

    }

	/// <summary>
	/// Centres a 480 by 790 layout area on the real screen, in pixels, before scaling.
	/// </summary>
	private static Vector3 posOffset;
    public static Vector3 PosOffset {
        get { return posOffset; }
    }

	// Popup part
	PopupScreen popup;
	bool anyPopup;
	Action PopupClosed { get; set; }
	
	// Semi-transparent layer drawn behind screens and popups
	Texture blackTex;
	Rect screenRect;

	// For showing IAP Screen
	bool showIAP;
	IAPScreen iapScreen;
	private Action IAPClosed;

	private bool isAnimating;

	/// <summary>
	/// Example: a portrait screen of 720x1280 has ratio 0.5625, below 480/800=0.6, so
	/// fitRatio=720/480=1.5. The offset is then x=(720-720)/2=0 and y=(1280-1185)/2=47.5. Example:
	/// a landscape screen of 1920x1080 has ratio 1.78, not below 1.66, so fitRatio=1080/480=2.25.
	/// </summary>
	protected virtual void Awake() {
		screenRect = new Rect(0, 0, Screen.width, Screen.height);

		// Fit screen	
		float fitRatio;
		float currRatio = (float)Screen.width / Screen.height;

		if (Screen.orientation == ScreenOrientation.Portrait) {
			if (currRatio < (480f / DEFAULT_SCREEN_SIZE)) {
				fitRatio = Screen.width / 480f;
			} else {
				fitRatio = Screen.height / DEFAULT_SCREEN_SIZE;
			}
		} else { // Landscape
			if (currRatio < 1.66f) {
				fitRatio = Screen.width / DEFAULT_SCREEN_SIZE;
			}
			else {
				fitRatio = Screen.height / 480f;
			}
		}

		// A 1x1 black pixel at 70% alpha, stretched over screenRect by DrawBlackLayer.
		Texture2D t = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		t.SetPixel(0, 0, new Color(0f, 0f, 0f, 0.7f));
		t.Apply();
		blackTex = t;

		uiScale = new Vector3(fitRatio, fitRatio, 1);
		posOffset = new Vector3((Screen.width  - fitRatio*480f) / 2f,
				                (Screen.height - fitRatio*790f) / 2f,
				                0f);
		guiMatrix = Matrix4x4.TRS(posOffset, Quaternion.identity, uiScale);
		// No screen is set yet, so this only disables the component until a screen is assigned.
		GUIScreen = null;
		HasFocus = true;

		popup = PopupScreen.Instance;
		// When the popup closes itself, it runs the same cleanup as a back press.
		popup.PopupClosed = ClosePopup;
	}

	/// <summary>
	/// The IAP screen is fetched once and reused. A second call replaces the previous close
	/// callback without invoking it.
	/// </summary>
	internal void ShowIAP(Action OnIAPClosed, bool notEnough=false) {
        if (iapScreen == null) {
            iapScreen = GUIManager.Instance.ScreenIAP;
        }
		iapScreen.ShowNotEnoughMessage(notEnough);
		IAPClosed = OnIAPClosed;
		iapScreen.IAPClosed = HideIAP;
		iapScreen.Enter();
		showIAP = true;
		if (!enabled) {
			enabled = true;
		}
	}

	internal void HideIAP() {
		if (screen == null) {
			enabled = false;
		}

		iapScreen.Exit();
		showIAP = false;
		// The callback is copied and cleared before it is invoked, so it may call ShowIAP again
		// without being wiped.
		Action closed = IAPClosed;
		IAPClosed = null;
		if (closed != null) {
			closed();
		}
	}

	protected void OnGUI() {
		DrawGUI();
	}

	protected void DrawGUI() {
		if (screen != null) {
			DrawBlackLayer();
		}
		
		GUI.matrix = guiMatrix;
		// While an overlay is open, the screen below is drawn but takes no input. A popup takes
		// precedence over the IAP screen, and only one overlay is drawn.
		GUI.enabled = !(anyPopup || showIAP);
		if (screen != null) {
			screen.Draw();
		}

		// Show popup message if any
		if (anyPopup) {
			GUI.enabled = true;
			if (popup.ShowBlackLayer) {
				DrawBlackLayer();
			}
			popup.Draw();
		} else if (showIAP) {
			GUI.enabled = true;
			DrawBlackLayer();
			iapScreen.Draw();
		}
	}

	/// <summary>
	/// Switches to the identity matrix so the layer covers every screen pixel whatever the scale
	/// and offset, then restores the caller's matrix.
	/// </summary>
	internal void DrawBlackLayer() {
		Matrix4x4 prevMatrix = GUI.matrix;
		GUI.matrix = Matrix4x4.identity;
		GUI.DrawTexture(screenRect, blackTex);
		GUI.matrix = prevMatrix;
	}

	internal void ShowPopup(Action OnPopupClosed) {
		// Replacing an open popup runs the old popup's close callback first.
		if (anyPopup) {
			ClosePopup();
		}

		PopupClosed = OnPopupClosed;
		if (!enabled) {
			enabled = true;
		}
		popup.Enter();
		anyPopup = true;
	}

	internal void ShowMessage(string msg, Action OnPopupClosed) {
		popup.SetMessage(msg);
		ShowPopup(OnPopupClosed);
	}
	
	internal void ClosePopup() {
		if (screen == null && !showIAP) {
			enabled = false;
		}

		popup.Exit();
		anyPopup = false;
		Action closed = PopupClosed;
		PopupClosed = null;
		if (closed != null) {
			closed();
		}
	}

	public bool OnBackPressed()
	{
		// The order is popup, then IAP screen, then the current screen. Each overlay takes the
		// back press before the screen does.
		if (anyPopup) {
			ClosePopup();
			return true;
		}
		else if (showIAP) {
			HideIAP();
			return true;
		}
		return screen.OnBackPressed();
	}

	// Pause this GUI if app is in background
	public bool HasFocus { get; private set; }
	void OnApplicationPause(bool paused) {
		HasFocus = !paused;
	}


	// Animation
	public bool IsAnimating { get { return isAnimating; } }

	void EnterFromTop() {
		StartCoroutine(CEnterFromTop());
	}

	/// <summary>
	/// Runs three legs with scale and x held fixed: from above the screen down to 50 units past
	/// rest in 0.3s, back up to -25 units in 0.1s, then to rest in 0.1s. With fitRatio 1.5 on a
	/// 1280-high screen, y goes -1280, 75, -37.5, 47.5. The final line snaps the matrix to the
	/// exact rest position.
	/// </summary>
	IEnumerator CEnterFromTop() {
		isAnimating = true;
		float startY = -Screen.height;
		float targetY = 50f * uiScale.y;
		Vector3 pos = new Vector3(posOffset.x, startY, posOffset.z);
		guiMatrix = Matrix4x4.TRS(pos, Quaternion.identity, uiScale);
		yield return StartCoroutine(CLerpMatrixPosY(startY, targetY, .3f));

		startY = targetY;
		targetY = -25f * uiScale.y;
		yield return StartCoroutine(CLerpMatrixPosY(startY, targetY, .1f));

		startY = targetY;
		targetY = posOffset.y;
		yield return StartCoroutine(CLerpMatrixPosY(startY, targetY, .1f));
	
		guiMatrix = Matrix4x4.TRS(posOffset, Quaternion.identity, uiScale);
		isAnimating = false;
	}

	/// <summary>
	/// Uses real time, so Time.timeScale does not affect it. On the last frame r can pass 1, and
	/// Mathf.Lerp clamps it to targetY. The loop ends early if the component is disabled.
	/// </summary>
	IEnumerator CLerpMatrixPosY(float startY, float targetY, float dur) {
		Vector3 pos = new Vector3(posOffset.x, startY, posOffset.z);
		float currTime = Time.realtimeSinceStartup;
		float lastTime = currTime;
		float elapsedTime = 0;
		float mod = 1f / dur;

		while (enabled && elapsedTime < dur) {
			yield return null;

			currTime = Time.realtimeSinceStartup;
			elapsedTime += currTime - lastTime;
			float r = elapsedTime * mod;
			pos.y = Mathf.Lerp(startY, targetY, r);
			guiMatrix = Matrix4x4.TRS(pos, Quaternion.identity, uiScale);
			lastTime = currTime;
		}
	}

	void OnClosed() {
		GUIScreen = null;
	}
}
