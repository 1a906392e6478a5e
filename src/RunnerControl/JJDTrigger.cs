/*
 * On a Player-tagged contact, calls TakeItem and EnterJJD on GameManager.Runner, then deactivates
 * itself.
 */
using UnityEngine;

public class JJDTrigger : MonoBehaviour
{
    void OnTriggerEnter(Collider c)
    {
        if (c.CompareTag("Player"))
        {
            RunnerController player = GameManager.Runner;
            player.TakeItem();
            player.EnterJJD();

            gameObject.SetActive(false);
        }
    }
}
