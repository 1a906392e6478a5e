using UnityEngine;

public class DragonChest : MonoBehaviour
{
    private ParticleSystem smoke;

    private void Awake() {
        smoke = GetComponentInChildren<ParticleSystem>();
    }

    public void PlaySmoke() {
        if (smoke.isPlaying) {
            smoke.Stop();
            smoke.Clear();
        }
        smoke.Play();
    }
}
