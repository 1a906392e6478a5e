/*
 * A runtime GUI element with a GUIText and a GUITexture on one GameObject, so both share a single
 * transform and are shown, hidden and positioned together. The constructor parents it and enables
 * it.
 */
using UnityEngine;

// A simple GameUI class that holds GUIText and GUITexture
public class GameTexture
{

    GameObject labelObject;
    Transform labelTransform;
    GUITexture labelTexture;
    GUIText labelText;
    Vector3 screenPosition;

    public GameTexture(Transform parent, string name, Texture tex, string text = "")
    {
        Init(name, tex, text);
        labelTransform.parent = parent;

        SetEnabled(true);
    }

    public void Init(string name, Texture tex, string text = "")
    {
        labelObject = new GameObject(name);
        labelTransform = labelObject.transform;
        // Zero x and y scale leaves the texture sized only by the pixel inset set through
        // SetPixelInset.
        labelTransform.localScale = new Vector3(0f, 0f, 1f);

        labelText = labelObject.AddComponent< GUIText >();
        labelText.text = text;
        
        labelTexture = labelObject.AddComponent< GUITexture >();
        labelTexture.texture = tex;
    }

    // Text Settings
    public void SetFont(Font font)
    {
        labelText.font = font;
    }

    public void SetFontSize(int fontSize)
    {
        labelText.fontSize = fontSize;
    }

    public void SetFontColor(Color color)
    {
        labelText.color = color;
    }

    public void SetGUIPosition(Vector3 pos)
    {
        labelTransform.position = pos;
    }

    public void SetPixelInset(Rect inset)
    {
        labelTexture.pixelInset = inset;
    }

    public void SetTextOffset(Vector2 offset)
    {
        // Shifts the text in pixels from the shared position; this is the only way to place it
        // apart from the texture.
        labelText.pixelOffset = offset;
    }

    public void SetEnabled(bool enabled)
    {
        labelObject.SetActive(enabled);
    }

    public void SetText(string text)
    {
        labelText.text = text;
    }
}
