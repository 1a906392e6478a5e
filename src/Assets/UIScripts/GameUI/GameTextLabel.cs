/*
 * Builds a text label at runtime. A new GameObject carries a GUIText, a child "Board" object
 * carries a GUITexture background, and the setters pass font, colour, position, inset and
 * visibility to those components.
 */
using UnityEngine;

// Another GameUI class that holds GUIText and GUITexture that can be added inside GUIPanel class
public class GameTextLabel : MovableGUI
{
    protected GameObject labelObject;
    protected Transform labelTransform;
    protected GUITexture labelTexture;
    protected GUIText labelText;
    protected Vector3 screenPosition;

    /// <summary>
    /// Init is virtual and runs here before any subclass constructor body, so an override cannot
    /// rely on fields that the subclass constructor sets.
    /// </summary>
    public GameTextLabel(Transform parent, string name, Texture tex = null, string text = "")
    {
        Init(name, tex, text);
        labelTransform.parent = parent;
    }

    protected virtual void Init(string name, Texture tex, string text = "")
    {
        labelObject = new GameObject(name);
        labelTransform = labelObject.transform;
        // Zero x and y scale makes the GUITexture's on-screen size come only from its pixelInset.
        labelTransform.localScale = new Vector3(0f, 0f, 1f);

        labelText = labelObject.AddComponent< GUIText >();
        labelText.text = text;
        // Rich text is off, so any markup in the string is drawn literally.
        labelText.richText = false;

        // The texture lives on a child, so it moves with the label while keeping its own zero
        // scale; disabling the label hides both.
        GameObject board = new GameObject(name + " Board"); // Create a empty game object with a transform component with the board's name
        Transform boardTransform = board.GetComponent<Transform>();
        boardTransform.parent = labelTransform; // Set the parent to the label's transform
        boardTransform.localPosition = Vector3.zero; // Reset the board transform
        boardTransform.localScale = new Vector3(0f, 0f, 1f);

        labelTexture = board.AddComponent< GUITexture >();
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

    /// <summary>
    /// GUI positions are in viewport space, where (0,0) is bottom-left and (1,1) is top-right.
    /// </summary>
    public void SetGUIPosition(Vector3 pos)
    {
        labelTransform.position = pos;
    }

    public Vector3 GetGUIPosition()
    {
        return labelTransform.position;
    }

    public Rect GetInset()
    {
        return labelTexture.pixelInset;
    }

    public void SetInset(Rect inset)
    {
        labelTexture.pixelInset = inset;
    }

    public void SetTextOffset(Vector2 offset)
    {
        labelText.pixelOffset = offset;
    }

    public void SetAnchorAlignment(TextAnchor anchor, TextAlignment alignment)
    {
        labelText.anchor = anchor;
        labelText.alignment = alignment;
    }

    public void SetEnabled(bool enabled)
    {
        labelObject.SetActive(enabled);
    }

    public void SetText(string text)
    {
        labelText.text = text;
    }

    public Transform LabelTransform
    {
        get { return labelTransform; }
    }
}
