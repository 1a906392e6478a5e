/*
 * Scales every GUITexture and GUIText under this object from a 480-pixel-wide layout to the
 * current screen width, and gives all text one font and colour.
 */
using UnityEngine;

public class DisplayManager : Singleton<DisplayManager> {

    private const float DEFAULT_SCREEN_SIZE = 800f;

    private static float uiScale;
    
    private Font textFont = null;
    private Color textColor;

    void Awake()
    {
        textFont = (Font)Resources.Load("Fonts/BRLNSR");
        textColor = new Color(0.48f, 0.39f, 0.28f, 1f);
        uiScale = 0f;
    }

	// Use this for initialization
	void Start () {
        ScaleUI();
	}

    public void ScaleUI()
    {
        if (uiScale == 0f)
        {
            if (Screen.orientation == ScreenOrientation.Portrait)
            {
                // Example: a 720 px wide portrait screen gives 1.5. The scale is computed only
                // while it is 0 and only in portrait.
                uiScale = Screen.width / 480f;
            }
        }

        // The true argument includes inactive children.
        GUITexture[] gts = GetComponentsInChildren<GUITexture>(true);
        for (int i = 0; i < gts.Length; i++)
        {
            gts[i].pixelInset = ScaleInset(gts[i].pixelInset);
        }

        GUIText[] gtexts = GetComponentsInChildren<GUIText>(true);
        for (int i = 0; i < gtexts.Length; i++)
        {
            gtexts[i].pixelOffset = ScaleOffset(gtexts[i].pixelOffset);

            gtexts[i].color = textColor;
            gtexts[i].font = textFont;
            // Font size is truncated to an int after scaling.
            gtexts[i].fontSize = (int)(gtexts[i].fontSize * uiScale);
        }
    }

    public static float UIScale
    {
        get { return uiScale; }
    }

    private Vector2 ScaleOffset(Vector2 offset)
    {
        offset.x *= uiScale;
        offset.y *= uiScale;
        return offset;
    }

    private Rect ScaleInset( Rect inset )
    {
        inset.x *= uiScale;
        inset.y *= uiScale;
        inset.width *= uiScale;
        inset.height *= uiScale;
        return inset;
    }
}
