/*
 * When a Player-tagged collider enters, gives the runner the coin-doubling power-up, calls
 * TakeItem, leaves Tako jump mode if active, and deactivates this pickup.
 */
using UnityEngine;

public class CoinX2Script : MonoBehaviour
{
	private void OnTriggerEnter(Collider c)
	{
		if (c.CompareTag("Player"))
		{
			RunnerController runner = GameManager.Runner;
			runner.SetPowerUp(GameEnum.PowerUp.COIN_X2);
			runner.TakeItem();
			if (Singleton<GameManager>.Instance.GetMode() == GameEnum.GameState.TAKO_JUMP)
			{
				runner.ExitTakoJump();
			}
			gameObject.SetActive(false);
		}
	}
}
