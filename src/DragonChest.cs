/*
 * Caches the Smoke child's particle system on Awake; PlaySmoke restarts it, clearing any smoke
 * still playing.
 */
using UnityEngine;

public class DragonChest : MonoBehaviour
{
    private ParticleSystem smoke;

    private void Awake() {
        smoke = transform.Find("Smoke").particleSystem;
    }

    public void PlaySmoke() {
        if (smoke.isPlaying) {
            smoke.Stop();
            smoke.Clear();
        }
        smoke.Play();
    }
}
