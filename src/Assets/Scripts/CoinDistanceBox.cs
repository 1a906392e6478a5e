/*
 * Builds a HUD box out of legacy GUITexture and GUIText objects: a background texture, a coin
 * count, a distance value and a multiplier made of a label plus eight bar images. The constructor
 * loads the texture, Init creates the object hierarchy, and the constructor then parents it; the
 * setters afterwards only change text, colour, position, visibility and how many bars show. Every
 * child is placed by pixel offsets from the box's anchor.
 */
using UnityEngine;

class CoinDistanceBox : MovableGUI
{
    protected GameObject boxObject = null;
    protected Transform boxTransform = null;
    protected GUITexture boxTexture = null;
    protected GUIText distanceText = null;

    GameObject[] multiplierBars;
    GUIText multiplierText;
    protected GUIText coinText = null;

    public CoinDistanceBox(Transform parent, string name)
    {
        Texture tex = GUIManager.LoadTextureNew("Gameplay/textbox_jarak_dan_coin");
        Init(name, tex);
        boxTransform.parent = parent;
    }

    protected virtual void Init(string name, Texture tex)
    {
        boxObject = new GameObject(name);
        boxTransform = boxObject.transform;
        // Zero x/y scale makes legacy GUI elements size themselves purely by pixelInset; each
        // child below does the same.
        boxTransform.localScale = new Vector3(0f, 0f, 1f);

        GameObject goBox = new GameObject("Box");
        Transform tBox = goBox.GetComponent<Transform>();
        tBox.parent = boxTransform;
        tBox.localPosition = Vector3.zero;
        tBox.localScale = new Vector3(0f, 0f, 1f);

        boxTexture = goBox.AddComponent<GUITexture>();
        boxTexture.texture = tex;
        // The inset places the box's anchor 200 px in from the texture's left edge and 154 px up
        // from its bottom.
        boxTexture.pixelInset = new Rect(-200f, -154f, tex.width, tex.height);

        InitCoinLabel();
        InitDistanceLabel();
    }

    private void InitCoinLabel()
    {
        GameObject goCoin = new GameObject("CoinText");
        Transform tCoin = goCoin.GetComponent<Transform>();
        tCoin.parent = boxTransform;
        // z of 1 draws the label in front of the box texture at z 0.
        tCoin.localPosition = new Vector3(0f, 0f, 1f);
        tCoin.localScale = new Vector3(0f, 0f, 1f);

        coinText = goCoin.AddComponent<GUIText>();
        coinText.anchor = TextAnchor.UpperRight;
        coinText.alignment = TextAlignment.Right;
        coinText.pixelOffset = new Vector2(-63f, -100f);
        coinText.fontSize = 27;
        coinText.richText = false;

        goCoin.AddComponent<FontResizer>();
    }

    private void InitDistanceLabel()
    {
        GameObject goDistance = new GameObject("DistanceText");
        Transform tDistance = goDistance.GetComponent<Transform>();
        tDistance.parent = boxTransform;
        tDistance.localPosition = new Vector3(0f, 0f, 1f);
        tDistance.localScale = new Vector3(0f, 0f, 1f);

        distanceText = goDistance.AddComponent<GUIText>();
        distanceText.anchor = TextAnchor.UpperRight;
        distanceText.alignment = TextAlignment.Right;
        distanceText.pixelOffset = new Vector2(-83f, -20f);
        distanceText.fontSize = 30;
        distanceText.richText = false;

        goDistance.AddComponent<FontResizer>();


        GameObject goMultiplierText = new GameObject("MultiplierText");
        Transform tMultiplierText = goMultiplierText.GetComponent<Transform>();
        // Multiplier label and bars are parented to the distance label, so they move with it.
        tMultiplierText.parent = tDistance;
        tMultiplierText.localPosition = new Vector3(0f, 0f, 1f);

        multiplierText = goMultiplierText.AddComponent<GUIText>();
        multiplierText.anchor = TextAnchor.UpperCenter;
        multiplierText.alignment = TextAlignment.Center;
        multiplierText.pixelOffset = new Vector2(-43f, -28f);
        multiplierText.fontSize = 32;
        multiplierText.richText = false;

        GameObject goMultiplierBar = new GameObject("MultiplierBar");
        Transform tMultiplierBar = goMultiplierBar.GetComponent<Transform>();
        tMultiplierBar.parent = tDistance;

        // Every bar shares this inset and is drawn in the same spot; their textures are loaded by
        // the names bar0 to bar7.
        Rect pixelInset = new Rect(-69, -75, 53, 53);

        multiplierBars = new GameObject[8];
        for (int i = 0; i < multiplierBars.Length; i++)
        {
            string name = "bar"+i;
            GameObject goBar = new GameObject(name);
            Transform tBar = goBar.GetComponent<Transform>();
            tBar.parent = tMultiplierBar;
            tBar.localPosition = new Vector3(0f, 0f, 1f);
            tBar.localScale = new Vector3(0f, 0f, 1f);

            GUITexture bar = goBar.AddComponent<GUITexture>();
            bar.texture = GUIManager.LoadTexture(name);
            bar.pixelInset = pixelInset;

            multiplierBars[i] = goBar;
        }

    }

    public void SetCoinDistanceTextColor(Color c)
    {
        coinText.color = c;
        distanceText.color = c;
    }

    /// <summary>
    /// pos is in the viewport space used by GUI elements.
    /// </summary>
    public void SetGUIPosition(Vector3 pos)
    {
        boxTransform.position = pos;
    }

    public Vector3 GetGUIPosition()
    {
        return boxTransform.position;
    }

    public void SetEnabled(bool enabled)
    {
        boxObject.SetActive(enabled);
    }

    public void SetCoinText(string text)
    {
        coinText.text = text;
    }

    public void SetDistanceText(string text)
    {
        distanceText.text = text;
    }

    /// <summary>
    /// Shows the multiplier as, e.g., 3x and activates the first n of the 8 bars, n being ratio * 8
    /// truncated: ratio 0.5 shows bars 0 to 3, 0.99 shows 7. ratio must stay within 0..1, since
    /// above 1 n would index past the array.
    /// </summary>
    public void SetMultiplier(int m, float ratio)
    {
        multiplierText.text = m + "x";
        int n = (int)(ratio*multiplierBars.Length);
        int i = 0;
        for (; i < n; i++)
            multiplierBars[i].SetActive(true);

        for (; i < multiplierBars.Length; i++)
            multiplierBars[i].SetActive(false);
    }
}
