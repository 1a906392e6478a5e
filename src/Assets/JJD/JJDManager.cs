/*
 * Runs a box-stacking round on a grid of 4 rows by 6 columns of boxes. LoadJJD lays a kinematic
 * ground row and six shadow markers, then StartJJD hooks the player's events and drops the first
 * row from high above. Each dropped row leaves one random column empty. When the player raises
 * OnJumpEnded, OnNextRow snaps that row one box above the current level, raises the level and,
 * after a camera move, drops the next row. Only four rows stay in the grid, older ones going to a
 * pool for reuse, and after three drops each drop strengthens global gravity. A squash ends the
 * round, plays an effect and raises OnJJDEnd three seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JJDManager : Singleton<JJDManager>
{
    // Ground grid info
    public const float START_X = -27;
    public const float START_Y = 5.2f;
    const float START_Z = -7.5f;
    const float END_DROP_Y = 1.8f;
    /// <summary>
    /// Drop rows spawn 28 above startPos, so with START_Y 5.2 the first row starts at y 33.2.
    /// </summary>
    const float START_DROP_Y = 28f;
    /// <summary>
    /// Grid pitch: each row sits BOX_SIZE above the previous one and each column BOX_SIZE further
    /// along z.
    /// </summary>
    const float BOX_SIZE = 3;

    const int NBOX_V = 4;
    const int NBOX_H = 6;
    /// <summary>
    /// Highest row index in activeBoxes; RecycleFirstRow shifts rows down and frees this one.
    /// </summary>
    const int TOP_ROW_IDX = NBOX_V - 1;

    Transform jjdParent;

    // The box structure 4x6
    JJDBox[,] activeBoxes;
    JJDBoxShadow[] boxShadows;
    /// <summary>
    /// GetBox takes from the front and RecycleBox appends at the back, so the oldest box is reused
    /// first.
    /// </summary>
    LinkedList<JJDBox> poolBox;

    /// <summary>
    /// Static, so it is set through JJDPlayer without an instance; OnDestroy clears it.
    /// </summary>
    static IJJDPlayer player;
    public static IJJDPlayer JJDPlayer
    {
        get { return player; }
        set { player = value; }
    }
    CameraJJD mainCam;
    public CameraJJD MainCam
    {
        get { return mainCam; }
    }

    enum JJDState
    {
        DROP_BOX,
        JUMP,
        DZIGH
    }

    /// <summary>
    /// Position of the first column of the current level; rows, shadows and drop heights are all
    /// placed relative to it, and it rises by BOX_SIZE on each OnNextRow.
    /// </summary>
    Vector3 startPos;
    public event System.Action OnJJDJump;
    public event System.Action OnJJDEnd;

    float EndDropY
    {
        get { return startPos.y + END_DROP_Y; }
    }

    GameObject[] boxPrefabs;
    /// <summary>
    /// One row per tile orientation as Euler angles; RandomBoxTile uses the same index in all three
    /// tables.
    /// </summary>
    int[,] boxAngles = new int[,] { { 270, 0, 0 }, { 270, 270, 0 }, { 270, 90, 0 }, { 270, 180, 0 } };
    /// <summary>
    /// Per orientation, {collider center, collider size}.
    /// </summary>
    float[,,] boxColliderInfos = new float[,,] { { { 0, 0, 0.5f }, { 3, 3, 2 } }, { { 0, 0, 0.5f }, { 3, 3, 2 } }, { { 0, 0, 0.5f }, { 3, 3, 2 } }, { { 0, 0, 0.5f }, { 3, 3, 2 } } };
    /// <summary>
    /// Per orientation, {center, size} of the bottom collider; the 90 and 270 degree turns swap its
    /// 3 and 2.8 sides between x and y.
    /// </summary>
    float[,,] bottomColliderInfos = new float[,,] { { { 0, 0, -1.1f }, { 3, 2.8f, 0.8f } }, { { 0, 0, -1.1f }, { 2.8f, 3, 0.8f } }, { { 0, 0, -1.1f }, { 2.8f, 3, 0.8f } }, { { 0, 0, -1.1f }, { 3, 2.8f, 0.8f } } };

    ParticleSystem boxDestroyedFX;
    /// <summary>
    /// Drops made this round, the first included; drives the gravity ramp in DropBoxes.
    /// </summary>
    int nJump;

    AudioClip jumpClip, squashClip;

    float startGravityY;

    void Awake()
    {
        jjdParent = GetComponent<Transform>();

        mainCam = Camera.main.GetComponent<CameraJJD>();

        activeBoxes = new JJDBox[NBOX_V, NBOX_H];
        boxShadows = new JJDBoxShadow[NBOX_H];
        poolBox = new LinkedList<JJDBox>();

        boxPrefabs = new GameObject[2];
        boxPrefabs[0] = Resources.Load<GameObject>("Prefabs/JJD/JJDBox1");
        boxPrefabs[1] = Resources.Load<GameObject>("Prefabs/JJD/JJDBox2");

        jumpClip = SoundManager.LoadSFX("Jump");
        squashClip = SoundManager.LoadSFX("dzigh");

        // Captured here as well as in StartJJD, so OnDestroy has a value to restore even if no
        // round started.
        startGravityY = Physics.gravity.y;
    }

    void OnJumped() // Jump event handler
    {
        HideBoxShadow();
        mainCam.ZoomTo(player.Position);
        Singleton<SoundManager>.Instance.PlaySFX(jumpClip, 0);
    }

    // init next layer - Jump event handler
    void OnNextRow()
    {
        // Target y is one box above the level; with startPos.y at 5.2 the row lands at 8.2.
        Vector3 boxPos = startPos;
        boxPos.y += BOX_SIZE;

        for (int i = 0; i < NBOX_H; ++i)
        {
            // Snaps the six boxes of the row just dropped, the empty one included, wherever they
            // are, into a straight row at the new level.
            activeBoxes[lastRowIdx, i].Position = boxPos;
            activeBoxes[lastRowIdx, i].IsEmpty = false;
            boxPos.z += BOX_SIZE;
        }

        // Raised after placement so the next DropBoxes spawns rows and shadows above the new top.
        startPos.y += BOX_SIZE;

        // boxPos.y now equals the new startPos.y, which CNextRow hands to the camera.
        StartCoroutine(CNextRow(boxPos.y));

        // foward
        if (OnJJDJump != null)
            OnJJDJump();
    }

    IEnumerator CNextRow(float lastBoxY)
    {
        // The next drop comes 0.4 s plus the 1 s passed to CDropBoxes after the row is placed.
        yield return new WaitForSeconds(0.4f);
        mainCam.RetargetCamera(lastBoxY);
        StartCoroutine(CDropBoxes(1f));
    }

    IEnumerator CDropBoxes(float delay)
    {
        yield return new WaitForSeconds(delay);
        DropBoxes();
    }

    void HideBoxShadow()
    {
        foreach (JJDBoxShadow shadow in boxShadows)
        {
            if (shadow.Visible)
                shadow.Visible = false;
        }
    }

    void DisableBoxShadow()
    {
        foreach (JJDBoxShadow shadow in boxShadows)
        {
            if (shadow.Active)
                shadow.Active = false;
        }
    }

    // event OnSquashed in jjdplayer
    void EndJJD()
    {
        // Reset so a later StartJJD again gets three drops before the gravity ramp starts.
        nJump = 0;
        DisableBoxShadow();
        Singleton<SoundManager>.Instance.PlaySFX(squashClip, 0);

        // Unhooked so further jumps build no rows after the squash; StartJJD subscribes again.
        player.OnJumped -= OnJumped;
        player.OnJumpEnded -= OnNextRow;
        player.OnSquashed -= EndJJD;

        // play box destroyed fx
        Transform gTr = boxDestroyedFX.transform;
        Vector3 playerPos = player.Position;
        playerPos.y += 2;
        gTr.position = playerPos;
        boxDestroyedFX.Play();
        StartCoroutine(PrepareEnd());
    }

    IEnumerator PrepareEnd()
    {
        mainCam.ZoomTo(player.Position);
        // The camera stays zoomed for three seconds before it returns and OnJJDEnd is raised.
        yield return new WaitForSeconds(3f);
        mainCam.RetargetCamera(player.Position.y);
        if (OnJJDEnd != null)
            OnJJDEnd();
    }

    public void LoadJJD(float zPos)
    {
        // Example: zPos 0 puts the first column at z -7.5 and the sixth at 7.5.
        startPos.Set(START_X, START_Y, zPos + START_Z);

        InitGround();
        InitBoxShadow();

        // box destroyed fx
        if (boxDestroyedFX == null)
        {
            // Created on the first load only and kept for later loads.
            GameObject fxObj = (GameObject)Instantiate(Resources.Load("Prefabs/BoxDestroyedFX"));
            boxDestroyedFX = fxObj.particleSystem;
            fxObj.transform.position = new Vector3(START_X, START_Y, START_Z);
        }
    }

    public void StartJJD()
    {
        // Does nothing until LoadJJD has created the shadows that DropBoxes uses; JJDPlayer must
        // also be set.
        if (boxShadows[0] == null)
            return;

        player.OnJumped += OnJumped;
        player.OnJumpEnded += OnNextRow;
        player.OnSquashed += EndJJD;

        // Gravity before the ramp, put back by OnDestroy.
        startGravityY = Physics.gravity.y;
        nJump = 0;
        DropBoxes();
    }

    void InitGround()
    {
        Vector3 colPos = startPos;

        for (int i = 0; i < NBOX_H; ++i)
        {
            JJDBox box = GetBox();
            box.IsEmpty = false;
            box.Position = colPos;
            // Kinematic, so the ground row is not moved by physics.
            box.rigidbody.isKinematic = true;
            RandomBoxTile(box);

            activeBoxes[0, i] = box;
            colPos.z += BOX_SIZE;
        }
        // Row 0 is the ground, so the first DropBoxes fills row 1.
        lastRowIdx = 0;
    }

    int lastRowIdx;
    void DropBoxes()
    {
        // The first three drops (nJump 0, 1, 2) leave gravity alone.
        bool isLowLevel = nJump < 3;

        // Rows 1 to 3 fill in turn; from the fourth drop on, the bottom row is recycled and the
        // new row reuses index 3.
        if (lastRowIdx < (NBOX_V - 1))
            ++lastRowIdx;
        else
            RecycleFirstRow();

        Vector3 colPos = startPos;
        colPos.y += START_DROP_Y;
        Vector3 shadowPos = startPos;
        shadowPos.y += BOX_SIZE;

        // Integer Random.Range excludes 6, so 0 to 5; with emptyIdx 2 both the box and the shadow
        // at index 2 are marked empty.
        int emptyIdx = Random.Range(0, NBOX_H);
        for (int i = 0; i < NBOX_H; ++i)
        {
            bool isEmpty = i == emptyIdx;
            JJDBox box = GetBox();
            box.IsEmpty = isEmpty;
            box.Position = colPos;
            RandomBoxTile(box);

            activeBoxes[lastRowIdx, i] = box;
            colPos.z += BOX_SIZE;

            JJDBoxShadow boxShadow = boxShadows[i];
            boxShadow.IsEmpty = isEmpty;
            boxShadow.Position = shadowPos;
            // A shown shadow stays shown for the first three drops and is hidden after that; a
            // hidden one stays hidden.
            if (boxShadow.Visible)
                boxShadow.Visible = isLowLevel;
            shadowPos.z += BOX_SIZE;
        }

        // updata gravity
        if (!isLowLevel)
        {
            Vector3 gravity = Physics.gravity;
            // The ramp stops once y is -30 or below; from -9.81 it takes 101 steps of 0.2, ending
            // at -30.01.
            if (gravity.y > -30)
            {
                gravity.y -= 0.2f;
                Physics.gravity = gravity;
            }
        }

        ++nJump;
    }

    void RandomBoxTile(JJDBox box)
    {
        int k = Random.Range(0, boxAngles.GetLength(0));

        Vector3 angles = new Vector3(boxAngles[k, 0], boxAngles[k, 1], boxAngles[k, 2]);
        Vector3 centerInfo = new Vector3(boxColliderInfos[k, 0, 0], boxColliderInfos[k, 0, 1], boxColliderInfos[k, 0, 2]);
        Vector3 sizeInfo = new Vector3(boxColliderInfos[k, 1, 0], boxColliderInfos[k, 1, 1], boxColliderInfos[k, 1, 2]);
        Vector3 bottomCenterInfo = new Vector3(bottomColliderInfos[k, 0, 0], bottomColliderInfos[k, 0, 1], bottomColliderInfos[k, 0, 2]);
        Vector3 bottomSizeInfo = new Vector3(bottomColliderInfos[k, 1, 0], bottomColliderInfos[k, 1, 1], bottomColliderInfos[k, 1, 2]);

        box.SetBox(angles, centerInfo, sizeInfo, bottomCenterInfo, bottomSizeInfo);
    }

    void InitBoxShadow()
    {
        Debug.Log("Init");
        GameObject shadowPref = Resources.Load<GameObject>("Prefabs/JJD/JJDBoxShadow");

        for (int i = 0; i < NBOX_H; ++i)
        {
            GameObject shadow = (GameObject)Instantiate(shadowPref);
            shadow.transform.parent = jjdParent;
            boxShadows[i] = shadow.GetComponent<JJDBoxShadow>();
            boxShadows[i].Visible = false;
        }
    }

    JJDBox GetBox()
    {
        JJDBox box;
        if (poolBox.Count > 0)
        {
            // A pooled box keeps the prefab variant it was built from.
            box = poolBox.First.Value;
            poolBox.RemoveFirst();
            box.gameObject.SetActive(true);
        }
        else
        {
            int k = Random.Range(0, boxPrefabs.Length);
            GameObject boxObj = (GameObject)Instantiate(boxPrefabs[k]);
            boxObj.transform.parent = jjdParent;
            box = boxObj.GetComponent<JJDBox>();
            // IsBox1 records which of the two prefabs was used.
            box.IsBox1 = (k == 0);
        }
        return box;
    }

    void RecycleBox(JJDBox box)
    {
        box.IsKinematic = false;
        poolBox.AddLast(box);
    }

    /// <summary>
    /// Recycle first row to pool and reorder active box 2D arr
    /// </summary>
    void RecycleFirstRow()
    {
        for (int c = 0; c < activeBoxes.GetLength(1); ++c)
        {
            // Example: a column [a, b, c, d] becomes [b, c, d, null] and a goes to the end of the
            // pool.
            JJDBox box = activeBoxes[0, c];
            
            for (int i = 0; i < TOP_ROW_IDX; ++i)
            {
                activeBoxes[i, c] = activeBoxes[i + 1, c];
            }
            activeBoxes[TOP_ROW_IDX, c] = null;
            RecycleBox(box);
        }
    }

    void OnDestroy()
    {
        // DropBoxes changes the global Physics.gravity, so the value captured at start is put
        // back.
        Vector3 gravity = Physics.gravity;
        gravity.y = startGravityY;
        Physics.gravity = gravity;

        OnJJDEnd = null;
        OnJJDJump = null;

        // The static player may outlive this object, so the handlers are removed from it.
        if (player != null)
        {
            player.OnJumped -= OnJumped;
            player.OnJumpEnded -= OnNextRow;
            player.OnSquashed -= EndJJD;
        }

        foreach (JJDBox box in activeBoxes)
        {
            if (box != null)
                Destroy(box.gameObject);
        }

        foreach (JJDBox box in poolBox)
        {
            if (box != null)
                Destroy(box.gameObject);
        }

        foreach (JJDBoxShadow shadow in boxShadows)
        {
            if (shadow != null)
                Destroy(shadow.gameObject);
        }

        activeBoxes = null;
        boxShadows = null;
        poolBox.Clear();
        poolBox = null;

        // Cleared; the next player must register again through JJDPlayer.
        player = null;
    }
}
