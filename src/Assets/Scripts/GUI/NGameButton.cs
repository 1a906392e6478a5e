/*
 * Touch-driven GUI button built from a GUITexture with Icon, Overlay and Top children.
 * SetTouchEnabled subscribes its handlers to the static TouchManager events. A tap counts only
 * when both the touch start and the touch end hit the button texture; it then fires OnAction,
 * plays the click sound and shows a UIParticle at the button's center. While touch is enabled, a
 * coroutine pulses the Top texture around the insets cached by UpdateInset, and OnDisable puts
 * those cached insets back.
 */
using System.Collections;
using UnityEngine;

public class NGameButton : MonoBehaviour, MovableGUI {
    //Sound Effect
    private const int SFX_CHANNEL = 1;

    private AudioClip clickSFX;

    public delegate void OnActionEvent(NGameButton button);
    public event OnActionEvent OnAction;

    private GameObject buttonObject;
    private Transform buttonTransform;
    private GUITexture buttonTexture;

    private GUITexture iconTexture;
    private GUITexture iconOverlayTexture;
    private GUITexture topTexture;

    /// <summary>
    /// Set when a touch begins on the button; a release triggers the action only while it is still
    /// set.
    /// </summary>
    private bool clicked;
    private bool buttonEnabled;

    /// <summary>
    /// Stays at zero width until UpdateInset caches the insets; OnDisable restores nothing while
    /// the width is 0.
    /// </summary>
    private Rect baseRect;

    private Rect iconRect;
    private Rect iconOverlayRect;
    private Rect topRect;
    private bool animStarted;

    public bool TouchEnabled {
        get {
            return buttonEnabled;
        }
    }

    // Use this for initialization
    private void Awake() {
        buttonObject = gameObject;
        buttonTransform = transform;
        buttonTexture = guiTexture;
        iconTexture = buttonTransform.Find("Icon").guiTexture;
        iconOverlayTexture = buttonTransform.Find("Overlay").guiTexture;
        topTexture = buttonTransform.Find("Top").guiTexture;
    }

    private void Start() {
        clickSFX = GUIManager.ButtonClickSFX;

        // Covers touch having been enabled before Start. If that earlier call already launched the
        // animation, the animStarted guard in CStartAnim makes this a no-op.
        if (buttonEnabled) {
            StartCoroutine(CStartAnim());
        }
    }

    private void OnDestroy() {
        // Unsubscribes from the static TouchManager events so they stop calling into a destroyed
        // button.
        SetTouchEnabled(false);
    }

    private void OnDisable() {
        // Deactivating the object stops its coroutines, so the flag is cleared here to let
        // CStartAnim run again later.
        animStarted = false;

        if (baseRect.width != 0) {
            // Puts every layer back to its cached inset so a half-finished pulse is not left on
            // screen; any exception while doing so is ignored.
            try {
                if (buttonTexture != null) {
                    buttonTexture.pixelInset = baseRect;
                }

                if (iconTexture != null) {
                    iconTexture.pixelInset = iconRect;
                }

                if (iconOverlayTexture != null) {
                    iconOverlayTexture.pixelInset = iconOverlayRect;
                }

                if (topTexture != null) {
                    topTexture.pixelInset = topRect;
                }
            } catch {
            }
        }
    }

    /// <summary>
    /// Pulses the Top texture while buttonEnabled stays true: one second easing from its cached
    /// inset to a stretched target, then one second back, repeated. When touch is disabled it snaps
    /// back to the cached inset. With UIScale 1, STRETCH is 10, so the target is 10 px wider and 10
    /// px shorter, shifted by x −5 and y +5, and keeps the same center.
    /// </summary>
    private IEnumerator CStartAnim() {
        if (animStarted) {
            yield break;
        }

        animStarted = true;

        float STRETCH = 10f * DisplayManager.UIScale;

        float dw = STRETCH;
        float dx = -(STRETCH / 2f);
        float dh = -dw;
        float dy = -dx;

        // Only the Top layer is animated. Rect is a struct, so pixelInsets holds a copy of topRect
        // taken now, and a later UpdateInset does not change this run.
        GUITexture[] textures = new GUITexture[] { topTexture };
        Rect[] pixelInsets = new Rect[] { topRect };

        Rect[] targets = new Rect[pixelInsets.Length];

        for (int i = 0; i < targets.Length; i++) {
            Rect r = pixelInsets[i];

            r.x += dx;
            r.y += dy;
            r.width += dw;
            r.height += dh;

            targets[i] = r;
        }

        yield return null;

        float dur = 1f;

        float mod = 1f / dur;

        while (buttonEnabled) {
            float elapsedTime = 0f;

            while (elapsedTime < dur && buttonEnabled) {
                float dt = Time.deltaTime;

                elapsedTime += dt;

                float r = elapsedTime * mod;

                for (int i = 0; i < pixelInsets.Length; i++) {
                    textures[i].pixelInset = GameUtils.Lerp(pixelInsets[i], targets[i], r);
                }

                yield return null;
            }

            elapsedTime = 0f;

            while (elapsedTime < dur && buttonEnabled) {
                float dt = Time.deltaTime;

                elapsedTime += dt;

                float r = elapsedTime * mod;

                for (int i = 0; i < pixelInsets.Length; i++) {
                    textures[i].pixelInset = GameUtils.Lerp(targets[i], pixelInsets[i], r);
                }

                yield return null;
            }
        }

        for (int i = 0; i < pixelInsets.Length; i++) {
            textures[i].pixelInset = pixelInsets[i];
        }
        animStarted = false;
    }

    public void SetGUIPosition(Vector3 pos) {
        buttonTransform.position = pos;
    }

    public void SetInset(Rect inset) {
        buttonTexture.pixelInset = inset;
        iconTexture.pixelInset = inset;
        iconOverlayTexture.pixelInset = inset;
        topTexture.pixelInset = inset;
    }

    public void SetActive(bool active) {
        buttonObject.SetActive(active);
    }

    public void SetEnabled(bool enable) {
        buttonObject.SetActive(enable);
        SetTouchEnabled(enable);
    }

    private void OnTouchBegan(Vector2 pos) {
        // Each touch handler ignores input while touch is disabled or while the button or a parent
        // is inactive.
        if (!buttonEnabled || !buttonObject.activeInHierarchy) {
            return;
        }

        clicked = buttonTexture.HitTest(new Vector3(pos.x, pos.y));
    }

    private void OnTouchMoved(Vector2 pos) {
        if (!buttonEnabled || !buttonObject.activeInHierarchy) {
            return;
        }

        if (clicked) {
        }
    }

    private void OnTouchEnded(Vector2 pos) {
        if (!buttonEnabled || !buttonObject.activeInHierarchy) {
            return;
        }

        if (clicked) {
            clicked = false;

            if (buttonTexture.HitTest(new Vector3(pos.x, pos.y))) {
                if (OnAction != null) {
                    OnAction(this);
                }

                if (clickSFX != null) {
                    Singleton<SoundManager>.Instance.PlaySFX(clickSFX, SFX_CHANNEL);
                }

                // Converts to screen pixels for the particle: the transform position is a 0–1
                // screen fraction and the inset is a pixel offset. For example, position x 0.5 on
                // an 800 px screen with inset x −50 and width 100 gives rb.x 350 and center x 400.
                Vector3 tp = buttonTransform.position;

                Rect rb = buttonTexture.pixelInset;

                rb.x += (tp.x * Screen.width);
                rb.y += (tp.y * Screen.height);

                Vector2 rp = new Vector2(rb.x + rb.width / 2, rb.y + rb.height / 2);

                UIParticle.Show(rp);
            }
        }
    }

    public void RemoveAllActionListener() {
        OnAction = null;
    }

    public void SetTouchEnabled(bool enabled) {
        // Returning on an unchanged value keeps each handler subscribed at most once.
        if (buttonEnabled == enabled) {
            return;
        }

        buttonEnabled = enabled;

        if (buttonEnabled == true) {
            TouchManager.OnTouchBegan += OnTouchBegan;
            TouchManager.OnTouchMoved += OnTouchMoved;
            TouchManager.OnTouchEnded += OnTouchEnded;

            // iconTexture is set only in Awake, so the pulse starts here only once the children
            // are cached; Start covers a call made before that.
            if (iconTexture != null) {
                StartCoroutine(CStartAnim());
            }
        } else {
            TouchManager.OnTouchBegan -= OnTouchBegan;
            TouchManager.OnTouchMoved -= OnTouchMoved;
            TouchManager.OnTouchEnded -= OnTouchEnded;
        }
    }

    public Transform GetTransform() {
        return buttonTransform;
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

    public void SetIconOverlay(Texture texIconOverlay) {
        iconOverlayTexture.texture = texIconOverlay;
    }

    /// <summary>
    /// Pressed means touch is disabled, which also ends the pulse loop.
    /// </summary>
    public void SetPressed(bool flag) {
        SetTouchEnabled(!flag);
    }

    public void UpdateInset() {
        // Caches the current insets that OnDisable restores and CStartAnim pulses from. The
        // overlay gets a copy of the icon's rect, not its own inset.
        baseRect = buttonTexture.pixelInset;

        iconRect = iconTexture.pixelInset;
        iconOverlayRect = iconRect;
        topRect = topTexture.pixelInset;
    }
}
