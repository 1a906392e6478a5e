/*
 * Flies an egg icon from a screen point to the multiplier, loading its texture on the first call
 * and keeping it.
 */
using UnityEngine;

public class FlyingEggManager : FlyingIconManager {
    // The multiplier of CoinDistanceBox
    private static readonly Vector2 MULTIPLIER = new Vector2(-43f, -28f);

    private Texture eggTex;

    public void FlyEgg(Vector2 screenPos) {
        if (eggTex == null) {
            eggTex = GUIManager.LoadTextureNew("simb_telor");
        }
        Fly(eggTex, new Color(0.5f, 0.5f, 0.5f, 0.5f), screenPos, MULTIPLIER);
    }
}
