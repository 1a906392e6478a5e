/*
 * Drives the game camera through a state machine keyed on GameEnum.GameState.
 * ChangeView(GameState) picks a target pose for the new mode, and FixedUpdate both advances eased
 * view changes and keeps the camera following the runner along z, and along y in some modes. The
 * intro from the menu and the dragon-catch moves run as coroutines; FixedUpdate leaves the camera
 * alone in ENTER_NORMAL and while the dragon coroutines hold isTransition. fromPos, targetPos,
 * targetRot, offsetZ and elapsedTime are shared between the ChangeView overloads, FixedUpdate and
 * the coroutines, so a mode change sets them before raising isChangeView.
 */
using System.Collections;
using UnityEngine;

public class CameraController : Singleton<CameraController>
{
    /// <summary>
    /// Tako jump view: the camera is shifted 2 units sideways on entry, then lifted whenever the
    /// runner climbs more than 4 units above it.
    /// </summary>
    private const float TAKOJUMP_OFFSET_X = 2f;
    private const float TAKOJUMP_OFFSET_Y = 4f;

    /// <summary>
    /// Height above the runner held while sliding in NORMAL mode; also the y of the pose targeted
    /// when leaving the main menu.
    /// </summary>
    private const float SLIDE_OFFSET_Y = 12f;

    /// <summary>
    /// Flap view puts the camera at fixed x = -30, 2 above and 5 behind the runner on entry, then
    /// trails it 6 behind in z.
    /// </summary>
    private const float FLAP_POS_X = -30f;
    private const float FLAP_OFFSET_Y = 2f;
    private const float FLAP_OFFSET_Z = 6f;

    private const float CAMERA_STEP = 7f;

    /// <summary>
    /// Intermediate point the intro swings through before settling behind the runner; the X value
    /// also sets the sideways offset when leaving CATCH_DRAGON.
    /// </summary>
    private const float MAINTONORMAL_OFFSET_X = 13f;
    private const float MAINTONORMAL_OFFSET_Y = 10f;
    private const float MAINTONORMAL_OFFSET_Z = 36f;

    private RunnerController runner;
    private Transform cameraTransform;
    private Transform runnerTransform;

    /// <summary>
    /// Current camera mode; FixedUpdate branches on it and each coroutine loop stops once it
    /// changes.
    /// </summary>
    private GameEnum.GameState mode;

    private Vector3 mainMenuPos;
    private Quaternion mainMenuRot;

    private Vector3 enterNormalPos;

    private Vector3 normalPos;
    private Quaternion normalRot;
    private float normalOffsetZ;

    private Quaternion takoJumpRot;
    private Quaternion flapRot;

    private Vector3 rightSidePos;
    private Quaternion rightSideRot;

    private Vector3 flyPosePos;
    private Quaternion flyPoseRot;

    private Vector3 catchDragonPos;

    /// <summary>
    /// Interpolation endpoints shared by the ChangeView overloads and the coroutines.
    /// </summary>
    private Vector3 fromPos;
    private Quaternion fromRot;
    private Vector3 targetPos;
    private Quaternion targetRot;
    /// <summary>
    /// Runner-relative z offset applied each FixedUpdate in the follow modes.
    /// </summary>
    private float offsetZ;
    /// <summary>
    /// Seconds since the current eased view change began; reset to 0 at each start and on finish.
    /// </summary>
    private float elapsedTime;

    /// <summary>
    /// isChangeView means FixedUpdate is easing toward targetPos/targetRot; isTransition means a
    /// coroutine owns the camera and FixedUpdate skips following; slide is the last slide state
    /// seen in NORMAL, used to detect its start and end.
    /// </summary>
    private bool isChangeView;
    private bool mainMenu;
    private bool isTransition;
    private bool slide;

    /// <summary>
    /// Pose saved on entering TAKO_JUMP, FLAP or JJD and restored on return to NORMAL. newPos holds
    /// the last interpolated position, read as a runner-relative offset in FLY.
    /// </summary>
    private Vector3 lastCamPos;
    private Vector3 newPos;

    void Awake()
    {
        // The camera object persists across scene loads.
        DontDestroyOnLoad(gameObject);

        cameraTransform = GetComponent<Transform>();

        mainMenuPos = new Vector3(0f, 7f, 30.3f);
        mainMenuRot = Quaternion.Euler(15.8f, 180f, 0f);

        enterNormalPos = new Vector3(0f, SLIDE_OFFSET_Y, 60f);

        normalPos = new Vector3(0f, 16f, -13.8f);
        normalRot = Quaternion.Euler(27f, 0f, 0f);

        rightSidePos = new Vector3(30f, 5f, -13f);
        rightSideRot = Quaternion.Euler(3.9f, -51f, 0f);

        flyPosePos = new Vector3(0f, 3f, -10f);
        flyPoseRot = Quaternion.Euler(10f, 0f, 0f);

        catchDragonPos = new Vector3(10f, 6f, 8.5f);

        takoJumpRot = Quaternion.Euler(0f, 270f, 0f);
        flapRot = Quaternion.Euler(0f, 90f, 0f);
    }

    void Start()
    {
        runner = GameManager.Runner;
        runnerTransform = runner.RunnerTransform;

        LookMainMenu();
    }

    void Update()
    {
    }

    public void LookMainMenu()
    {
        // Cancels any intro or dragon coroutine so it cannot keep moving the camera after this
        // reset.
        StopAllCoroutines();
        mode = GameEnum.GameState.MAIN_MENU;

        fromPos = mainMenuPos;
        fromRot = mainMenuRot;
        offsetZ = 0f;

        cameraTransform.position = mainMenuPos;
        cameraTransform.rotation = mainMenuRot;

        targetPos = enterNormalPos;
        newPos = enterNormalPos;

        isChangeView = false;
        isTransition = false;

        // Obstacles stay opaque on the menu; the intro turns this back on once input is enabled.
        TransparentObstacle.AllowTransparent = false;
    }

    public void LookMainToNormal()
    {
        isChangeView = false;
        mode = GameEnum.GameState.ENTER_NORMAL;
        StartCoroutine(AnimateMainToNormal());
    }

    /// <summary>
    /// Phase one moves over 1 s from the menu pose to the fixed intro point while turning toward
    /// the runner; phase two eases for 0.5 s to normalPos behind the runner. Each loop exits early
    /// if mode leaves ENTER_NORMAL.
    /// </summary>
    private IEnumerator AnimateMainToNormal()
    {
        MapManager mapManager = Singleton<MapManager>.Instance;
        bool allowRecycle = mapManager.AllowRecycle;
        // Map recycling is paused for the intro and restored only if the intro completes while
        // still in ENTER_NORMAL.
        mapManager.AllowRecycle = false;

        targetPos = new Vector3(MAINTONORMAL_OFFSET_X, MAINTONORMAL_OFFSET_Y, MAINTONORMAL_OFFSET_Z);
        float elapsedT = 0f;
        // mod turns elapsed seconds into a 0..1 fraction; Vector3.Lerp clamps, so an overshoot on
        // the last step lands exactly on the target.
        float dur = 1f, mod = 1f/dur;
        while (mode == GameEnum.GameState.ENTER_NORMAL && elapsedT < dur)
        {
            yield return new WaitForFixedUpdate();
            elapsedT += Time.fixedDeltaTime;

            float r = elapsedT * mod;
            cameraTransform.position = Vector3.Lerp(mainMenuPos, targetPos, r);

            Vector3 dir = runnerTransform.position - cameraTransform.position;
            dir.Normalize();
            // Blending the current forward toward dir by r gradually turns the camera to face the
            // runner.
            cameraTransform.forward = Vector3.Lerp(cameraTransform.forward, dir, r);
        }

        // Local that shadows the fromRot field; the field is left untouched.
        Quaternion fromRot = cameraTransform.localRotation;
        Vector3 from = cameraTransform.position;
        targetPos = normalPos;
        elapsedT = 0f;
        dur = 0.5f; mod = 1f/dur;
        while (mode == GameEnum.GameState.ENTER_NORMAL && elapsedT < dur)
        {
            yield return new WaitForFixedUpdate();
            elapsedT += Time.fixedDeltaTime;

            float r = elapsedT * mod;
            // z tracks the runner every step so the camera ends normalPos.z behind it while the
            // runner keeps moving.
            targetPos.z = runnerTransform.position.z + normalPos.z;
            cameraTransform.position = Vector3.Lerp(from, targetPos, r);
            cameraTransform.localRotation = Quaternion.Lerp(fromRot, normalRot, r);
        }

        if (mode == GameEnum.GameState.ENTER_NORMAL)
        {
            // Starts a 1 s eased settle driven by FixedUpdate; the wait below lasts until that
            // settle clears isChangeView.
            ChangeView(GameEnum.GameState.NORMAL);
            Singleton<MapManager>.Instance.AllowRecycle = allowRecycle;
        }

        if (!Singleton<GameManager>.Instance.IsTutorial())
        {
            while (isChangeView)
                yield return null;

            runner.EnableInput(true);
            TransparentObstacle.AllowTransparent = true;
        }
    }

    void FixedUpdate()
    {
        if (isChangeView)
        {
            // ChangeView() uses this time as its lerp factor, so the easing ends after 1 s, or 2 s
            // in FLY.
            elapsedTime += Time.deltaTime;
            ChangeView();
        }

        if (mode == GameEnum.GameState.TAKO_JUMP)
        {
            Vector3 c = cameraTransform.position;
            // Example: camera y 10, runner y 16 gives diffY 2; the camera rises to 12 and the
            // runner is told of the same 2 units.
            float diffY = runnerTransform.position.y - c.y - TAKOJUMP_OFFSET_Y;
            if (diffY > 0f)
            {
                c.y += diffY;
                UpdateCamera(c);
                runner.TakoJumpAddY(diffY);
            }
        }
        else if (mode == GameEnum.GameState.FLAP)
        {
            // The flap view moves only in z and only while the runner is flapping.
            if (runner.Flapping)
            {
                Vector3 c = cameraTransform.position;
                c.z = runnerTransform.position.z - FLAP_OFFSET_Z;
                UpdateCamera(c);
            }
        }
        else if (mode != GameEnum.GameState.MAIN_MENU
            && mode != GameEnum.GameState.ENTER_NORMAL)
        {
            // A coroutine is positioning the camera; following here would fight it.
            if (isTransition)
                return;

            Vector3 c = cameraTransform.position;
            if (mode == GameEnum.GameState.FLY)
            {
                // In FLY, ChangeView() does not move the camera but blends newPos from the fly
                // pose toward normalPos, applied here as an offset from the runner. Example: after
                // 1 s mulT is 0.5, giving a y offset of 3 + (16 - 3) * 0.5 = 9.5.
                if (isChangeView)
                {
                    c.y = runnerTransform.position.y + newPos.y;
                    c.z = runnerTransform.position.z + newPos.z;
                }
                else
                {
                    c.y = runnerTransform.position.y + normalPos.y;
                    c.z = runnerTransform.position.z + normalPos.z;
                }
            }
            else if (mode == GameEnum.GameState.CATCH_DRAGON)
            {
                c.y = runnerTransform.position.y + catchDragonPos.y;
                c.z = runnerTransform.position.z + offsetZ;
            }
            else
            {
                // Other modes follow in z only; x and y are left to the eased view change.
                c.z = runnerTransform.position.z + offsetZ;
            }

            if (mode == GameEnum.GameState.NORMAL)
            {
                if (runner.IsSlide())
                {
                    // Slide start: ease y to 12 above the runner. ChangeView(0.1f) returns at its
                    // first check because isChangeView is already set, so the easing runs through
                    // FixedUpdate's ChangeView().
                    if (!slide)
                    {
                        slide = true;
                        isChangeView = true;
                        elapsedTime = 0f;
                        targetPos = c;
                        targetPos.y = runnerTransform.position.y + SLIDE_OFFSET_Y;
                        targetRot = normalRot;
                        ChangeView(0.1f);
                    }
                    else if (!isChangeView)
                    {
                        // Once the slide easing is done, y is held directly above the runner.
                        c.y = runnerTransform.position.y + SLIDE_OFFSET_Y;
                    }
                }
                else if (slide)
                {
                    // Slide end: ease back toward the absolute normalPos height.
                    slide = false;
                    isChangeView = true;
                    elapsedTime = 0f;
                    targetPos = normalPos;
                    targetRot = normalRot;
                    ChangeView(0.1f);
                }
            }

            UpdateCamera(c);
        }
    }

    private void UpdateCamera(Vector3 newCamPos)
    {
        cameraTransform.position = newCamPos;
    }

    private void OnTap(Vector2 ev)
    {

        // Sets mode directly rather than through ChangeView(GameState), so targetPos and targetRot
        // keep whatever the last view change set.
        if (mode != GameEnum.GameState.YAK_RIDE)
        {
            mode = GameEnum.GameState.YAK_RIDE;
            elapsedTime = 0f;
            isChangeView = true;
        }
    }

    /// <summary>
    /// Records the new mode, then sets up the transition for it. Some modes snap at once and
    /// return; CATCH_DRAGON, and NORMAL after CATCH_DRAGON, hand off to coroutines; the rest fall
    /// through to start an eased change. A repeat of the current mode is ignored.
    /// </summary>
    public void ChangeView(GameEnum.GameState v)
    {
        if (v == mode)
        {
            return;
        }

        GameEnum.GameState prevMode = mode;
        mode = v;

        // When the component is disabled the mode is still stored but no camera work is done.
        if (!enabled)
        {
            return;
        }

        switch (mode)
        {
            case GameEnum.GameState.TUTORIAL:
                offsetZ = normalPos.z;
                runnerTransform = runner.RunnerTransform;
                targetPos = normalPos;
                targetRot = normalRot;
                break;
            case GameEnum.GameState.NORMAL:
                offsetZ = normalPos.z;
                // From Tako jump the saved pose is restored with no easing; from FLAP and JJD it
                // is restored and then eased like any other entry.
                if (prevMode == GameEnum.GameState.TAKO_JUMP)
                {
                    cameraTransform.position = lastCamPos;
                    cameraTransform.rotation = normalRot;
                    return;
                }
                else if (prevMode == GameEnum.GameState.FLAP)
                {
                    cameraTransform.position = lastCamPos;
                    cameraTransform.rotation = normalRot;
                }
                else if (prevMode == GameEnum.GameState.JJD)
                {
                    cameraTransform.position = lastCamPos;
                    cameraTransform.rotation = normalRot;
                }
                else if (prevMode == GameEnum.GameState.CATCH_DRAGON)
                {
                    runnerTransform = runner.RunnerTransform;
                    StartCoroutine(CCatchDragonToNormal());
                    return;
                }

                runnerTransform = runner.RunnerTransform;
                targetPos = normalPos;
                targetRot = normalRot;
                break;
            case GameEnum.GameState.FLY_POSE:
                targetPos = flyPosePos;
                targetRot = flyPoseRot;
                offsetZ = flyPosePos.z;
                targetPos.x = runnerTransform.position.x;
                break;
            case GameEnum.GameState.FLY:
                // The runner transform may be replaced here, so fromPos.z is shifted by the z gap
                // between old and new transforms to keep the camera at the same world z. Example:
                // old z 100, new z 104 gives fromPos.z = -10 - 4 = -14, and 104 - 14 = 90 = 100 -
                // 10.
                Vector3 oldPos = runnerTransform.position;
                runnerTransform = runner.RunnerTransform;
                fromPos = flyPosePos;
                fromPos.z -= (runnerTransform.position.z - oldPos.z);
                targetPos = normalPos;
                targetRot = normalRot;
                offsetZ = normalPos.z;
                break;
            case GameEnum.GameState.CATCH_DRAGON:
                StartCoroutine(CCatchDragon());
                return;
            case GameEnum.GameState.YAK_RIDE:
                targetPos = rightSidePos;
                targetRot = rightSideRot;
                offsetZ = rightSidePos.z;
                break;
            case GameEnum.GameState.TAKO_JUMP:
                // TAKO_JUMP, FLAP and JJD save the pose for the return to NORMAL and cancel any
                // easing; the first two also snap the camera at once.
                isChangeView = false;
                lastCamPos = cameraTransform.position;
                Vector3 c = lastCamPos;
                c.x += TAKOJUMP_OFFSET_X;
                cameraTransform.position = c;
                cameraTransform.rotation = takoJumpRot;
                return;
            case GameEnum.GameState.FLAP:
                isChangeView = false;
                lastCamPos = cameraTransform.position;
                Vector3 d = runner.RunnerPosition;
                d.x = FLAP_POS_X;
                d.y += FLAP_OFFSET_Y;
                // Entry puts the camera 5 behind the runner; FixedUpdate then trails it at
                // FLAP_OFFSET_Z.
                d.z -= 5f;
                cameraTransform.position = d;
                cameraTransform.rotation = flapRot;
                return;
            case GameEnum.GameState.JJD:
                isChangeView = false;
                lastCamPos = cameraTransform.position;
                return;
            case GameEnum.GameState.GAME_OVER:
                return;
        }

        // Common path for eased modes: FixedUpdate now drives ChangeView() from elapsedTime 0.
        elapsedTime = 0f;
        isChangeView = true;
        return;
    }

    /// <summary>
    /// Two 0.5 s phases, each stopping early if mode leaves NORMAL: swing beside the runner while
    /// turning toward it, then settle at normalPos with normalRot. isTransition holds off
    /// FixedUpdate's follow throughout.
    /// </summary>
    private IEnumerator CCatchDragonToNormal()
    {
        // y is the camera's current height, added to the runner's position below.
        Vector3 catchToNormal = new Vector3(MAINTONORMAL_OFFSET_X, cameraTransform.position.y, -7f);

        isChangeView = false;
        isTransition = true;

        Vector3 fromDir = cameraTransform.forward;

        fromPos = cameraTransform.position;
        float t = 0f;
        while (mode == GameEnum.GameState.NORMAL && t < 0.5f)
        {
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
            // Doubling maps the 0.5 s phase onto a 0..1 lerp factor.
            float r = t * 2;
            targetPos = runnerTransform.position + catchToNormal;
            cameraTransform.position = Vector3.Lerp(fromPos, targetPos, r);

            Vector3 dir = runnerTransform.position - cameraTransform.position;
            cameraTransform.forward = Vector3.Lerp(fromDir, dir, r);
        }

        fromPos = cameraTransform.position;
        fromRot = cameraTransform.rotation;
        targetRot = normalRot;
        t = 0f;
        while (mode == GameEnum.GameState.NORMAL && t < 0.5f)
        {
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
            float r = t * 2;
            targetPos = runnerTransform.position + normalPos;
            cameraTransform.position = Vector3.Lerp(fromPos, targetPos, r);
            cameraTransform.rotation = Quaternion.Lerp(fromRot, targetRot, r);
        }

        Debug.Log(targetPos);
        isTransition = false;
    }

    /// <summary>
    /// Over 1 s moves toward catchDragonPos relative to the moving runner and turns to face it,
    /// using t directly as the lerp factor. offsetZ is set for the follow that resumes once
    /// isTransition clears.
    /// </summary>
    private IEnumerator CCatchDragon()
    {
        isChangeView = false;
        isTransition = true;

        fromPos = cameraTransform.position;
        offsetZ = catchDragonPos.z;
        float t = 0f;

        Vector3 fromDir = cameraTransform.forward;

        while (mode == GameEnum.GameState.CATCH_DRAGON && t < 1f)
        {
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
            targetPos = runnerTransform.position + catchDragonPos;
            cameraTransform.position = Vector3.Lerp(fromPos, targetPos, t);

            Vector3 dir = runnerTransform.position - cameraTransform.position;
            cameraTransform.forward = Vector3.Lerp(fromDir, dir, t);
        }

        isTransition = false;
    }

    /// <summary>
    /// Per-step easing. Outside FLY it re-reads fromPos from the current position, so each step
    /// covers the fraction elapsedTime of the remaining distance (at 0.1 s, 10%), and keeps z so
    /// FixedUpdate's z follow stands. In FLY fromPos is fixed and only newPos is computed. Rotation
    /// snaps to targetRot once time exceeds minT; position is not snapped.
    /// </summary>
    private void ChangeView()
    {
        float minT;
        float mulT;
        bool changeZ = mode != GameEnum.GameState.FLY;
        if (changeZ)
        {
            fromPos = cameraTransform.position;
            minT = 1.0f;
            mulT = elapsedTime;
        }
        else
        {
            minT = 2f;
            mulT = elapsedTime * 0.5f;
        }

        fromRot = cameraTransform.rotation;

        newPos = Vector3.Lerp(fromPos, targetPos, mulT);
        if (changeZ)
        {
            newPos.z = fromPos.z;
            cameraTransform.position = newPos;
        }

        cameraTransform.rotation = Quaternion.Lerp(fromRot, targetRot, mulT);

        if (elapsedTime > minT)
        {
            cameraTransform.rotation = targetRot;
            elapsedTime = 0f;
            isChangeView = false;
        }
    }

    /// <summary>
    /// Variant with a caller-given end time; it does nothing while an easing is running.
    /// </summary>
    private void ChangeView(float dur)
    {
        if (isChangeView) return;

        fromRot = cameraTransform.rotation;

        bool changeZ = mode != GameEnum.GameState.FLY;
        if (changeZ)
        {
            fromPos = cameraTransform.position;
        }

        newPos = Vector3.Lerp(fromPos, targetPos, elapsedTime);
        if (changeZ)
        {
            newPos.z = fromPos.z;
            cameraTransform.position = newPos;
        }

        cameraTransform.rotation = Quaternion.Lerp(fromRot, targetRot, elapsedTime);

        if (elapsedTime > dur)
        {
            cameraTransform.rotation = targetRot;
            elapsedTime = 0f;
            isChangeView = false;
        }
    }
}
