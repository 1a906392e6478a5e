using UnityEngine;

// GameUI.GamePanel class (not to be confused with UnityEngine.GUIElement)
// A container class with multiple GameTexts and a texture (background). In Unity GUIElement is equivalent to Transform component
public class GamePanel
{
    private GameObject panelObject;
    private Transform panelTransform;
    private GUITexture panelTexture;
    private Vector3 screenPosition;

    public GamePanel(Transform parent, string name, Texture tex)
    {
        Init(name, tex);
        panelTransform.parent = parent;
        SetEnabled(true);
    }

    public void Init(string name, Texture tex)
    {
        panelObject = new GameObject(name);
        panelTransform = panelObject.transform;
        // With zero x/y scale, a GUITexture draws at the pixel size of its inset instead of
        // stretching with the screen.
        panelTransform.localScale = new Vector3(0f, 0f, 1f);

        panelTexture = panelObject.AddComponent<GUITexture>();
        panelTexture.texture = tex;
    }

    public void SetGUIPosition(Vector3 pos)
    {
        // GUI elements take their position in viewport coordinates, 0 to 1.
        panelTransform.position = pos;
    }

    public void SetInset(Rect inset)
    {
        panelTexture.pixelInset = inset;
    }

    public void SetEnabled(bool enabled)
    {
        panelObject.SetActive(enabled);
    }

    public void AddLabel(GameTextLabel label)
    {
    }
}
