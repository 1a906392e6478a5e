/*
 * Controls one pooled coin: its value, size and material come from a shared three-entry pattern
 * that successive ResetState calls step through, and it spins until collected. Static state
 * (pattern, magnet and freeze flags, loaded materials and sounds, an ice-cube pool) is shared by
 * every coin, so InitStaticResources must run before any coin's Awake. With the magnet on, coins
 * near the runner fly to it; in winter each coin carries a pooled ice cube; when frozen, touching
 * a coin knocks it away diagonally instead of collecting it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CoinController : MonoBehaviour
{
    /// <summary>
    /// Magnet range, checked separately on x and z, so the catch area is a 28 by 28 square around
    /// the runner.
    /// </summary>
    private const float PULL_DISTANCE = 14f;

    private RunnerController runner;

    private Transform coinTransform = null;
    private Transform iceCubeTransform = null;
    private Renderer coinRenderer = null;
    private float rotateSpeed;

    private bool pulled;
    private bool bounce;

    private Vector3 movingDirection = Vector3.zero;

    /// <summary>
    /// Entries index coinValue, coinScale and coinMats, so each must be 0, 1 or 2.
    /// </summary>
    private static int[] currentPattern = new int[3];
    private static int nextPatternIdx = 0;

    private static readonly int[] coinValue = { 1, 2, 3 };
    private static readonly Vector3[] coinScale = { new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.75f, 0.75f, 0.75f), new Vector3(1f, 1f, 1f) };

    private static Material[] coinMats = null;
    private static AudioClip coinSFX = null;
    private static AudioClip coinFrozenSFX = null;

    private static bool frozen = false;
    public static AudioClip CoinSFX { get { return coinSFX; } }
    
    /// <summary>
    /// Ice cubes taken off coins when winter ends, reused before any new one is instantiated.
    /// </summary>
    private static LinkedList<Transform> poolIceCubeList = new LinkedList<Transform>();

    /// <summary>
    /// Each reset coin starts 10 degrees further around than the last, wrapping at 360, so
    /// neighbouring coins spin out of step.
    /// </summary>
    private static int startAngleY = 0;
    private Vector3 eulerAngles;
    private int point;
    private static bool isMagnet = false;

    public static void InitStaticResources()
    {
        coinMats = new Material[3];
        coinMats[0] = (Material)Resources.Load("Materials/CoinBronze");
        coinMats[1] = (Material)Resources.Load("Materials/CoinSilver");
        coinMats[2] = (Material)Resources.Load("Materials/CoinGold");

        coinSFX = SoundManager.LoadSFX("Coin");
        coinFrozenSFX = SoundManager.LoadSFX("Coin Frozen");
    }

    void Awake()
    {
        coinTransform = GetComponent<Transform>();
        coinRenderer = renderer;
        coinTransform.localScale = coinScale[0];
        coinRenderer.sharedMaterial = coinMats[0];
        rotateSpeed = 2f;
    }

    void Start()
    {
        runner = GameManager.Runner;
    }

    /// <summary>
    /// Restarts the pattern, clears the freeze, and turns every child of the coin manager back into
    /// the smallest bronze coin.
    /// </summary>
    public static void Reset()
    {
        nextPatternIdx = 0;
        frozen = false;

        Transform pObjTransform = Singleton<MapManager>.Instance.GetCoinManager();
        foreach (Transform child in pObjTransform)
        {
            child.localScale = coinScale[0];
            child.renderer.sharedMaterial = coinMats[0];
        }
    }

    public void ResetState()
    {
        // Example: pattern {0, 2, 1} gives the next three coins values 1, 3 and 2, then repeats.
        point = coinValue[currentPattern[nextPatternIdx]];
        eulerAngles = new Vector3(0f, startAngleY, 0f);
        transform.rotation = Quaternion.Euler(eulerAngles);
        transform.localScale = coinScale[currentPattern[nextPatternIdx]];
        coinRenderer.sharedMaterial = coinMats[currentPattern[nextPatternIdx]];

        nextPatternIdx++;
        if (nextPatternIdx == currentPattern.Length)
            nextPatternIdx = 0;

        startAngleY += 10;
        if (startAngleY >= 360)
            startAngleY = 0;

        pulled = false;
        bounce = false;
        movingDirection = Vector3.zero;
    }

    void Update()
    {
        if (isMagnet)
        {
            // Once pulled, the direction is recomputed each frame toward the runner; a bouncing
            // coin keeps its knock-away direction.
            if (pulled)
            {
                Transform runnerTransform = runner.RunnerTransform;

                movingDirection = runnerTransform.position - coinTransform.position;
                movingDirection.Normalize();
            }
            else if (!bounce)
            {
                Transform runnerTransform = runner.RunnerTransform;

                float diffX = Mathf.Abs(coinTransform.position.x - runnerTransform.position.x);
                float diffZ = Mathf.Abs(coinTransform.position.z - runnerTransform.position.z);
                if (diffX < PULL_DISTANCE && diffZ < PULL_DISTANCE)
                {
                    pulled = true;
                }
            }
        }

        if (Singleton<SeasonManager>.Instance.CurrentSeason == GameEnum.SeasonType.WINTER)
        {
            if (iceCubeTransform == null)
            {
                if (poolIceCubeList.Count > 0)
                {
                    iceCubeTransform = poolIceCubeList.First.Value;
                    poolIceCubeList.RemoveFirst();
                }
                else
                    iceCubeTransform = ((GameObject)Instantiate(Resources.Load("Prefabs/IceCube"))).transform;

                iceCubeTransform.parent = coinTransform;
                iceCubeTransform.localPosition = Vector3.zero;
                iceCubeTransform.localScale = Vector3.one;
                iceCubeTransform.gameObject.SetActive(true);
            }
        }
        else if (!frozen && iceCubeTransform != null)
        {
            iceCubeTransform.gameObject.SetActive(false);
            poolIceCubeList.AddLast(iceCubeTransform);
            iceCubeTransform = null;
            movingDirection = Vector3.zero;
        }

        if (pulled || bounce)
        {
            // Distance per frame is the runner's speed plus 0.5.
            coinTransform.position += (runner.GetSpeed() + 0.5f) * movingDirection;
        }
        else if (!frozen)
        {
            eulerAngles.y += rotateSpeed;
            coinTransform.rotation = Quaternion.Euler(eulerAngles);
        }
    }


    private static readonly Vector3 direction = new Vector3(0.707f, 0f, 0.707f);
    void OnTriggerEnter(Collider c)
    {
        // player hit the coin
        if (c.CompareTag("Player"))
        {
            if (frozen)
            {
                // Random.Range with ints excludes the upper bound, giving 0..3: one of four
                // diagonals in the x-z plane.
                int n = Random.Range(0, 4);
                if (n == 0)
                    movingDirection = direction;
                else if (n == 1)
                    movingDirection = new Vector3(-direction.x, direction.y, direction.z);
                else if (n == 2)
                    movingDirection = new Vector3(direction.x, direction.y, -direction.z);
                else
                    movingDirection = -direction;

                bounce = true;
                Singleton<SoundManager>.Instance.PlaySFX(coinFrozenSFX, 0);
            }
            else if (runner.AddCoin(point))
            {
                // point - 1 turns the coin value 1..3 back into a 0-based index.
                GUIManager.FlyCoin(point - 1, runner.RunnerPosition);
                SoundManager soundMgr = Singleton<SoundManager>.Instance;
                // Channel 2 is used while channel 1 is still playing, so quick pickups overlap.
                int channel = soundMgr.IsPlayingSFX(1) ? 2 : 1;

                soundMgr.PlaySFX(coinSFX, channel);
                gameObject.SetActive(false);
                Singleton<ParticleManager>.Instance.PlayCoinFX(coinTransform.position);
            }

            // Clearing pulled stops the magnet motion; an uncollected coin can be pulled again on
            // a later frame.
            pulled = false;
        }
    }

    public static void FreezeCoin(bool flag)
    {
        frozen = flag;
    }

    public static bool IsFrozen()
    {
        return frozen;
    }

    public static void SetCoinPattern(int[] pattern)
    {
        currentPattern = pattern;
        nextPatternIdx = 0;
    }

    public static void SetMagnet(bool flag)
    {
        isMagnet = flag;
    }
}
