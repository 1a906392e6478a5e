/*
 * Moves the character in the box-stacking round and registers it as JJDManager.JJDPlayer in Awake.
 * Each Update clears the danger and safe flags and runs Move. Move slides the character along z
 * toward the pointer while it is on the ground, applies its own gravity, moves it through the
 * CharacterController and clamps z to 8 units either side of where it stood when enabled. Jump
 * launches it and raises OnJumped; Move raises OnJumpEnded once the upward speed turns negative,
 * and landing returns it to idle. OnDanger and OnSafe switch the animation and face between jumps,
 * and Squash stops the character and raises OnSquashed.
 */
using UnityEngine;
using System.Collections;

public class JJDTako : MonoBehaviour, IJJDPlayer
{
    /// <summary>
    /// Used as the per-second rate of the z speed Lerp in Move.
    /// </summary>
    const float MOVE_STEP = 7f;
    const float MOVE_SPEED = 50f;
    const float JUMP_SPEED = 15f;
    /// <summary>
    /// Applied per second; with JUMP_SPEED 15 a jump peaks after 0.75 s, about 5.6 units up.
    /// </summary>
    const float DECCELERATION_Y = -20f;
    const float LIMIT_Z = 8f;
    
    Transform pTransform;
    public event System.Action OnSquashed;
    public event System.Action OnJumped;
    public event System.Action OnJumpEnded;
    Animation anim;
    CharacterController charController;
    Vector3 velocity;

    /// <summary>
    /// Cleared at the start of each Update, so they hold only what OnDanger and OnSafe set since
    /// then.
    /// </summary>
    bool danger = false;
    bool safe = false;

    public Vector3 Position
    {
        get { return pTransform.position; }
        private set { pTransform.position = value; }
    }

    Vector3 Forward
    {
        set { pTransform.forward = value; }
    }

    RunnerController runner;

    float limitLeft, limitRight;

    Camera jjdCam;
    void Awake()
    {
        pTransform = GetComponent<Transform>();
        anim = GetComponent<Animation>();
        charController = GetComponent<CharacterController>();
        runner = GetComponent<RunnerController>();
        jjdCam = Camera.main;

        anim["JJD Run"].speed = 2f;

        JJDManager.JJDPlayer = this;
    }

    void OnEnable()
    {
        velocity = Vector3.zero;
        LookToCamera();
        anim.Play("JJD Idle");

        // Limits are fixed at each enable: enabled at z 3, the character moves between -5 and 11.
        float curPos = Position.z;
        limitLeft = curPos - LIMIT_Z;
        limitRight = curPos + LIMIT_Z;
    }

    void Update()
    {
        // danger init
        danger = false;
        safe = false;

        Move();
    }

    /// <summary>
    /// Z-axis move and Y-axis jump
    /// </summary>
    void Move()
    {
        // Parabol event
        if (jumpUp)
        {
            if (velocity.y < 0)
            {
                // Peak reached: the character starts falling and the manager is told to place the
                // next row.
                jumpUp = false;
                jumpDown = true;
                if (OnJumpEnded != null)
                    OnJumpEnded();
            }

            // Held at 0 while rising, and it stays 0 while falling because neither branch changes
            // it.
            velocity.z = 0;
        }
        else if (!jumpDown)
        {
            if (Input.GetMouseButton(0))
            {
                // Compares the screen x of the pointer with the character's; a gap of 10 pixels or
                // less counts as no input.
                Vector3 charPos = jjdCam.WorldToScreenPoint(Position);
                Vector3 touchPos = Input.mousePosition;
                Vector3 dir = (touchPos - charPos);

                if (Mathf.Abs(dir.x) > 10)
                {
                    float moveSpeed = 0;

                    // Z-axis move
                    if (touchPos.x < charPos.x)
                    {
                        moveSpeed = -MOVE_SPEED; // left
                        LookTo(true);
                    }
                    else
                    {
                        moveSpeed = MOVE_SPEED; // right
                        LookTo(false);
                    }
                    const float ACCELERATION = MOVE_STEP;
                    // Mathf.Lerp clamps t to 1; at 60 fps t is about 0.117, so the first frame
                    // from rest gives a speed of about 5.8 toward ±50.
                    float lerpSpeed = ACCELERATION * Time.deltaTime;
                    velocity.z = Mathf.Lerp(velocity.z, moveSpeed, lerpSpeed);

                    if (!anim.IsPlaying("JJD Run"))
                        anim.CrossFade("JJD Run", 0.1f);
                }
                else
                {
                    velocity.z = 0;
                    if (anim.IsPlaying("JJD Run"))
                        Idle();
                }
            }
            else
            {
                velocity.z = 0;
                if (anim.IsPlaying("JJD Run"))
                    Idle();
            }
        }

        // When speed is 0 on the ground, the else branch adds a small downward speed, which the
        // next grounded frame zeroes again.
        if (charController.isGrounded && velocity.y < 0) // touch the ground
        {
            velocity.y = 0;
            if (jumpDown)
            {
                jumpDown = false;
                LookToCamera();
                anim.CrossFade("JJD Idle", 0.1f);
            }
        }
        else
        {
            velocity.y += DECCELERATION_Y * Time.deltaTime;
        }

        // Keeps movement on the y-z plane.
        velocity.x = 0;

        charController.Move(velocity * Time.deltaTime);

        // Check z-line device
        Vector3 pos = Position;
        // Clamped after the controller move by writing the transform directly.
        if (pos.z > limitRight)
        {
            pos.z = limitRight;
            Position = pos;
        }
        else if (pos.z < limitLeft)
        {
            pos.z = limitLeft;
            Position = pos;
        }
    }

    void Idle()
    {
        anim.CrossFade("JJD Idle", 0.1f);
    }

    public void OnDanger()
    {
        if (IsJump)
            return;

        // Clearing safe lets a danger override an earlier OnSafe in the same frame.
        if (danger || safe)
            safe = false;

        // The animation and panic face start once rather than restarting on every call.
        if (!anim.IsPlaying("Look Up"))
        {
            anim.CrossFade("Look Up", 0.1f);
            LookToCamera();
            runner.SetTakoFace(RunnerController.FACE_PANIC);
        }
        danger = true;
    }

    public void OnSafe()
    {
        if (IsJump)
            return;

        // Acts only if neither flag is set, so a danger in the same frame wins whichever call
        // comes first.
        if (!danger && !safe)
        {
            safe = true;
            if (!anim.IsPlaying("JJD Idle"))
                anim.CrossFade("JJD Idle", 0.1f);

            LookToCamera();
            runner.SetTakoFace(RunnerController.FACE_NORMAL);
        }
    }

    public void Squash()
    {
        if (enabled)
        {
            safe = false;
            danger = true;
            // Started before disabling; disabling the component stops Update but not its
            // coroutines.
            StartCoroutine(CSquash());
            enabled = false;

            charController.center = new Vector3(0, 0.5f, 1);
            charController.radius = 1.5f;
            charController.height = 1f;
            
            // Undoes the speed-up that Jump adds to Time.timeScale.
            Time.timeScale = 1; // *** fixed game speed

            if (OnSquashed != null)
                OnSquashed();
        }
    }

    IEnumerator CSquash()
    {
        runner.SetTakoFace(RunnerController.FACE_HURT);
        AnimationState squashedState = anim["Squashed"];
        squashedState.speed = 0.5f;
        anim.Play("Squashed");

        // Waits until the half-speed clip has played through, then 0.5 s more, before Squashed2.
        while (squashedState.time < squashedState.length) { yield return null; }
        yield return new WaitForSeconds(0.5f);
        
        anim.Play("Squashed2");
    }

    // Jump process nums
    bool jumpUp = false;
    bool jumpDown = false;
    bool IsJump
    {
        get { return jumpUp || jumpDown; }
    }

    /// <summary>
    /// Use only on JJD client :note - Jump process
    /// </summary>
    public void Jump()
    {
        if (IsJump == false && enabled == true && danger == false)
        {
            jumpUp = true;
            // Integer Random.Range excludes 5, so one of JJD Up1 to JJD Up4 plays.
            anim.Play("JJD Up" + Random.Range(1, 5));

            // Random force
            Vector3 forward = new Vector3(Random.Range(0.1f, 0.9f), 0, Random.Range(-0.9f, 0.9f));
            forward.Normalize();
            Forward = forward;

            // Each jump adds 0.01 to Time.timeScale, so ten jumps give 1.1; Squash sets it back to
            // 1.
            Time.timeScale += 0.01f;

            velocity.y = JUMP_SPEED;

            if (OnJumped != null)
                OnJumped();
        }
    }

    void LookTo(bool left)
    {
        // Left is -z, which matches the negative moveSpeed in Move.
        Forward = left ? Vector3.back : Vector3.forward;
    }

    public void LookToCamera()
    {
        Forward = Vector3.right;
    }
}
