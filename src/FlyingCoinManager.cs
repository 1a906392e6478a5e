/*
 * Flies a coin icon, tinted by its type, from a screen point to the coin counter, loading the
 * texture on the first call; a type outside 0 to 2 throws.
 */
using UnityEngine;

public class FlyingCoinManager : FlyingIconManager {
    // The coin counter of CoinDistanceBox
    private static readonly Vector2 COIN_COUNTER = new Vector2(-63f, -100f);

    // 0 bronze, 1 silver, 2 gold
    private static readonly Color[] coinColors = {
        new Color(0.55f, 0.35f, 0.2f, 0.5f),
        new Color(0.45f, 0.45f, 0.5f, 0.5f),
        new Color(0.5f, 0.5f, 0.5f, 0.5f)
    };

    private Texture coinTex;

    public void FlyCoin(int coinType, Vector2 screenPos) {
        if (coinTex == null) {
            coinTex = GUIManager.LoadTextureNew("simb_coin");
        }
        Fly(coinTex, coinColors[coinType], screenPos, COIN_COUNTER);
    }
}
