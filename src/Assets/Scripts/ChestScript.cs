/*
 * On contact with a Player-tagged collider, credits a chest, counts a taken item, ends an active
 * Tako jump and deactivates the chest.
 */
using UnityEngine;

public class ChestScript : MonoBehaviour {

    void OnTriggerEnter(Collider c)
    {
        if(c.CompareTag("Player"))
        {
            RunnerController runner = GameManager.Runner;
            runner.ObtainChest();
            runner.TakeItem();

            //if takojump
            if (Singleton<GameManager>.Instance.GetMode() == GameEnum.GameState.TAKO_JUMP)
                runner.ExitTakoJump();

            gameObject.SetActive(false);
        }
    }
}
