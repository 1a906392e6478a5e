/*
 * Plays the game's particle effects: a single coin effect moved to each pickup point, a lazily
 * created coin burst, and pooled fire and tree-fire systems. Each fire kind has an active list and
 * a free pool. Play takes a system from the pool or instantiates the prefab. Update moves systems
 * the runner has left behind back into the pool unless the game is in FLAP mode.
 * StopAllFireParticleFX returns every active system to its pool at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleManager : Singleton<ParticleManager> {
    private Transform particleManager;
    private Transform CoinParticleTransform;
    private ParticleSystem CoinParticleFX;

    /// <summary>
    /// Active fire systems in play order; the matching pool holds stopped, cleared systems ready
    /// for reuse.
    /// </summary>
    private LinkedList<ParticleSystem> listFireParticleFX;
    private LinkedList<ParticleSystem> poolFireParticleFX;

    private LinkedList<ParticleSystem> listFireTreeParticleFX;
    private LinkedList<ParticleSystem> poolFireTreeParticleFX;

    private GameObject prefabFireParticleFX;
    private GameObject prefabFireTreeParticleFX;

    private Transform coinBurstTransform;
    private ParticleSystem coinBurstParticleFX;

    private Transform runnerTransform;
    private GameManager gameManager;

    private void Awake() {
        // Needs scene objects named Particle Manager and CoinParticleFX, plus BurnFX and
        // BurnTreeFX prefabs under a Resources Prefabs folder.
        particleManager = GameObject.Find("Particle Manager").transform;
        CoinParticleTransform = GameObject.Find("CoinParticleFX").transform;
        CoinParticleFX = CoinParticleTransform.particleSystem;
        prefabFireParticleFX = (GameObject)Resources.Load("Prefabs/BurnFX");
        prefabFireTreeParticleFX = (GameObject)Resources.Load("Prefabs/BurnTreeFX");

        listFireParticleFX = new LinkedList<ParticleSystem>();
        poolFireParticleFX = new LinkedList<ParticleSystem>();

        listFireTreeParticleFX = new LinkedList<ParticleSystem>();
        poolFireTreeParticleFX = new LinkedList<ParticleSystem>();
    }

    // Use this for initialization
    private void Start() {
        gameManager = Singleton<GameManager>.Instance;
        // Read in Start, after every Awake has run.
        runnerTransform = GameManager.Runner.transform;
    }

    // Update is called once per frame
    private void Update() {
        float runnerZ = runnerTransform.position.z;

        // In FLAP mode nothing is recycled, so fires stay in the active list however far behind
        // they are.
        bool recycleFX = (gameManager.GetMode() != GameEnum.GameState.FLAP);

        // Count is taken first. Each system is removed from the front and either pooled or
        // re-added at the back, so each is visited once per frame and the survivors keep their
        // order. A fire is pooled once the runner is more than 4 units past it in z: runner z 20
        // recycles a fire at 15.5 but keeps one at 16.
        int count = listFireParticleFX.Count;

        for (int i = 0; i < count; i++) {
            ParticleSystem pfx = listFireParticleFX.First.Value;
            listFireParticleFX.RemoveFirst();

            if (recycleFX) {
                if (runnerZ - pfx.transform.position.z > 4) {
                    AddPoolParticleFX(pfx);
                } else {
                    listFireParticleFX.AddLast(pfx);
                }
            } else {
                listFireParticleFX.AddLast(pfx);
            }
        }


        count = listFireTreeParticleFX.Count;

        for (int i = 0; i < count; i++) {
            ParticleSystem pfx = listFireTreeParticleFX.First.Value;
            listFireTreeParticleFX.RemoveFirst();

            if (recycleFX) {
                if (runnerZ - pfx.transform.position.z > 4) {
                    AddPoolTreeParticleFX(pfx);
                } else {
                    listFireTreeParticleFX.AddLast(pfx);
                }
            } else {
                listFireTreeParticleFX.AddLast(pfx);
            }
        }
    }

    public void PlayCoinFX(Vector3 pos) {
        CoinParticleTransform.position = pos;

        // Restarts the single shared coin system, so a new pickup cuts off the previous burst.
        if (CoinParticleFX.isPlaying) {
            CoinParticleFX.Stop();
            CoinParticleFX.Clear();
        }

        CoinParticleFX.Play();
    }

    public void PlayFireParticleFX(Vector3 position) {
        ParticleSystem particleFX;

        // Reuses a pooled system when one exists, otherwise instantiates a new one under the
        // manager's transform; either way it joins the active list.
        if (poolFireParticleFX.Count > 0) {
            particleFX = poolFireParticleFX.First.Value;
            poolFireParticleFX.RemoveFirst();
        } else {
            particleFX = ((GameObject)Instantiate(prefabFireParticleFX)).particleSystem;
            particleFX.transform.parent = particleManager;
        }

        listFireParticleFX.AddLast(particleFX);

        // The prefab's own position acts as an offset, so position is relative to it.
        particleFX.gameObject.transform.position = prefabFireParticleFX.transform.position + position;

        particleFX.Play();
    }

    public void PlayFireTreeParticleFX(Vector3 position) {
        ParticleSystem particleFX;

        if (poolFireTreeParticleFX.Count > 0) {
            particleFX = poolFireTreeParticleFX.First.Value;
            poolFireTreeParticleFX.RemoveFirst();
        } else {
            particleFX = ((GameObject)Instantiate(prefabFireTreeParticleFX)).particleSystem;
            particleFX.transform.parent = particleManager;
        }

        listFireTreeParticleFX.AddLast(particleFX);

        particleFX.gameObject.transform.position = prefabFireTreeParticleFX.transform.position + position;

        particleFX.Play();
    }

    public void StopAllParticleFX() {
        CoinParticleFX.Clear();
        CoinParticleFX.Stop();

        StopAllFireParticleFX();
    }

    public void StopAllFireParticleFX() {
        while (listFireParticleFX.Count > 0) {
            ParticleSystem particleFX = listFireParticleFX.First.Value;
            listFireParticleFX.RemoveFirst();
            AddPoolParticleFX(particleFX);
        }

        while (listFireTreeParticleFX.Count > 0) {
            ParticleSystem particleFX = listFireTreeParticleFX.First.Value;
            listFireTreeParticleFX.RemoveFirst();
            AddPoolTreeParticleFX(particleFX);
        }
    }

    /// <summary>
    /// Stop and Clear drop any live particles before the system waits in the pool.
    /// </summary>
    public void AddPoolParticleFX(ParticleSystem particleFX) {
        particleFX.Stop();
        particleFX.Clear();
        poolFireParticleFX.AddLast(particleFX);
    }

    public void AddPoolTreeParticleFX(ParticleSystem particleFX) {
        particleFX.Stop();
        particleFX.Clear();
        poolFireTreeParticleFX.AddLast(particleFX);
    }

    public void PlayCoinBurstFX(Vector3 pos) {
        // Created on first use and reused afterwards; each call restarts it at pos.
        if (coinBurstParticleFX == null) {
            GameObject coinBurstFXObject = (GameObject)Instantiate(Resources.Load("Prefabs/CoinBurstFX"));
            coinBurstTransform = coinBurstFXObject.transform;
            coinBurstParticleFX = coinBurstFXObject.particleSystem;
            coinBurstTransform.parent = particleManager;
        }

        coinBurstParticleFX.Stop();
        coinBurstParticleFX.Clear();

        coinBurstTransform.position = pos;

        coinBurstParticleFX.Play();
    }
}
