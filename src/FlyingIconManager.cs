/*
 * Moves icons in straight lines from a screen point to a HUD point over half a second, for
 * subclasses that call Fly. Update advances each flight by frame time and places its GUITexture by
 * pixel inset; finished icons are deactivated and pushed on a pool, which later Fly calls draw
 * from before making new objects.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class FlyingIconManager : MonoBehaviour {
    private const float FLY_TIME = 0.5f;
    private const float ICON_SIZE = 40f;
    private const float ICON_DEPTH = 10f;

    private class FlyingIcon {
        public GUITexture icon;
        public Vector2 from;
        public Vector2 to;
        public float time;
    }

    private List<FlyingIcon> flyingIcons = new List<FlyingIcon>();
    private Stack<FlyingIcon> pool = new Stack<FlyingIcon>();

    // From a screen point to a HUD point given as a pixel offset from the top right corner (as CoinDistanceBox lays it out)
    protected void Fly(Texture texture, Color color, Vector2 screenPos, Vector2 hudOffset) {
        // A UI scale of zero or less counts as 1.
        float scale = DisplayManager.UIScale > 0f ? DisplayManager.UIScale : 1f;

        FlyingIcon fi;
        if (pool.Count > 0) {
            fi = pool.Pop();
            fi.icon.gameObject.SetActive(true);
        } else {
            GameObject go = new GameObject("FlyingIcon");
            Transform t = go.transform;
            t.parent = transform;
            t.position = new Vector3(0f, 0f, ICON_DEPTH);
            // Zero x and y scale makes the GUITexture's size come only from its pixel inset.
            t.localScale = new Vector3(0f, 0f, 1f);

            fi = new FlyingIcon();
            fi.icon = go.AddComponent<GUITexture>();
        }

        fi.icon.texture = texture;
        fi.icon.color = color;
        fi.from = screenPos;
        // Offsets are negative, from the top right: at scale 2 on a 1280×720 screen, (-63, -100)
        // gives (1154, 520).
        fi.to = new Vector2(Screen.width + hudOffset.x * scale, Screen.height + hudOffset.y * scale);
        fi.time = 0f;
        SetInset(fi, scale);

        flyingIcons.Add(fi);
    }

    private void Update() {
        float scale = DisplayManager.UIScale > 0f ? DisplayManager.UIScale : 1f;

        // Walks backwards, so RemoveAt does not skip the next flight.
        for (int i = flyingIcons.Count - 1; i >= 0; i--) {
            FlyingIcon fi = flyingIcons[i];
            fi.time += Time.deltaTime;
            if (fi.time >= FLY_TIME) {
                fi.icon.gameObject.SetActive(false);
                flyingIcons.RemoveAt(i);
                pool.Push(fi);
            } else {
                SetInset(fi, scale);
            }
        }
    }

    private void SetInset(FlyingIcon fi, float scale) {
        float r = fi.time / FLY_TIME;
        float size = ICON_SIZE * scale;
        float x = Mathf.Lerp(fi.from.x, fi.to.x, r);
        float y = Mathf.Lerp(fi.from.y, fi.to.y, r);
        fi.icon.pixelInset = new Rect(x - size * 0.5f, y - size * 0.5f, size, size);
    }
}
