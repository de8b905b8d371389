/*
 * Drives a networked player character: each forward tick turns input into a normalized move
 * direction, spends and regenerates a stamina value for running and jumping, and moves the
 * SimpleKCC (or the transform directly when it is disabled). FixedUpdateNetwork writes networked
 * state (MovementInput, running, jump, MovementDirection, energy), and Render reads it to set
 * animator parameters. Update separately blends the handheld camera's sway amount after FadeIn or
 * FadeOut. Awake adjusts energy cost by account rank and caches components, and Spawned caches
 * them again. A jump raises an impulse that a coroutine clears after 0.1 s, then blocks further
 * jumps for one more wait.
 */
using System.Collections;
using Fusion;
using Fusion.Addons.SimpleKCC;
using UnityEngine;

public class ControllerKCC : NetworkBehaviour
{
    /// <summary>
    /// Its "Shake" float is set to 0 when idle, 1 when moving and 2 when running with energy; the
    /// Animator is re-enabled when a sway fade reaches 0.
    /// </summary>
    [SerializeField] private Animator camShake;
    [SerializeField] private UnityStandardAssets.Cameras.HandHeldCam camShakeCode;

    [SerializeField] private AudioClip[] footstepClips;
    /// <summary>
    /// Turned into walkWait and runWait in Awake.
    /// </summary>
    [SerializeField] private float walkingDelay, runningDelay;

    [Networked]
    public float energy { get; set; }
    /// <summary>
    /// Energy drained per second of running; Awake lowers it or replaces it depending on the
    /// account rank.
    /// </summary>
    public float energyConsumptionSpeed;
    public float energyRegenSpeed;
    Animation energyBarAnimation;
    Vector3 direction;

    AudioSource mySource;

    private float characterSpeed;
    private float jumpImpulse;

    protected SimpleKCC _ncc;
    protected NetworkTransform _nt;

    private bool HasNCC => (bool)GetComponent<Fusion.NetworkCharacterController>();

    [Networked]
    private InputAction _previousInputActions { get; set; }
    /// <summary>
    /// Set by JumpCooldown; while true, JUMP input is ignored.
    /// </summary>
    private bool jumpCooldown;

    private bool ShowSpeed => this && !TryGetComponent(out NetworkCharacterController c);//Skip this if already using the NetworkCharacterController

    /// <summary>
    /// Used only when the KCC is disabled, for direct transform movement.
    /// </summary>
    public float Speed = 6.0f;
    /// <summary>
    /// Set to 2 in CacheComponents; running multiplies it by 2.5, giving 5.
    /// </summary>
    private float walkSpeed;
    WaitForSeconds jumpWait, walkWait = null, runWait = null;

    /// <summary>
    /// When true, movement uses the character's own axes; otherwise it uses world axes.
    /// </summary>
    public bool TransformLocal = false;
    float ySensitivity, xSensitivity;

    CharacterCustomizationHandler skinLoader;
    
    Player myPlayer;

    [Networked]
    private Vector3 MovementDirection { get; set; }
    [Networked]
    private Vector2 MovementInput { get; set; }
    [Networked]
    private bool jump { get; set; }
    [Networked]
    private bool running { get; set; }
    [Networked]
    private int whatEmote { get; set; }
    [Networked]
    private bool doEmote { get; set; }
    /// <summary>
    /// Endpoints, progress and active flag of the camera sway fade run by Update.
    /// </summary>
    public float a, b;
    public bool lerp;
    public float t = -1;

    private void Update()
    {
        if (lerp)
        {
            // Fading toward 5 advances at 5 per second (0.2 s); any other target advances at 2 per
            // second (0.5 s).
            t += Time.deltaTime * (b == 5 ? 5 : 2);
            camShakeCode.m_BaseSwayAmount = Mathf.Lerp(a, b, t);
            if (t > 1)
            {
                // Snaps to the target so the fade ends exactly on b.
                camShakeCode.m_BaseSwayAmount = b;
                if (b == 0)
                {
                    camShake.enabled = true;
                }
                lerp = false;
            }
        }
    }

    public void FadeIn()
    {
        a = 0;
        b = 5;
        t = 0;
        lerp = true;
    }
    public void FadeOut()
    {
        a = 5;
        b = 0;
        t = 0;
        lerp = true;
    }

    public void Awake()
    {
        SetSensitivity();

        // A numeric rank below 200 lowers the cost by rank/2500; for example, rank "100" subtracts
        // 0.04. Non-numeric ranks and ranks of 200 or more subtract nothing here.
        energyConsumptionSpeed -= float.TryParse(AccountInfo.rank, out _) ? float.Parse(AccountInfo.rank) < 200 ? float.Parse(AccountInfo.rank) / 2500 : 0 : 0;
        
        // && binds tighter than ||, so this means "numeric and at least 200" or one of the named
        // ranks; either replaces the cost with a flat 0.02.
        if (float.TryParse(AccountInfo.rank, out _) && float.Parse(AccountInfo.rank) >= 200 || AccountInfo.rank == "A" || AccountInfo.rank == "PRO" || AccountInfo.rank == "ART" || AccountInfo.rank == "$"  || AccountInfo.rank == "VIP")
        {
            energyConsumptionSpeed = 0.02f;
        }

        // Spawned calls this again; the null checks mean gravity is set only when _ncc is first
        // found.
        CacheComponents();
        // This waits 0.1 s; it is how long jump stays true and the impulse stays
        // applied.
        jumpWait = new WaitForSeconds(.1f);
        walkWait = new WaitForSeconds(walkingDelay);
        runWait = new WaitForSeconds(runningDelay);

        skinLoader = GetComponent<CharacterCustomizationHandler>();

        mySource = GetComponent<AudioSource>();
    }
    public override void Spawned()
    {
        CacheComponents();
    }
    private void CacheComponents()
    {
        if (!_ncc)
        {
            _ncc = GetComponent<SimpleKCC>();
            // Gravity is four times the project's gravity.
            _ncc.SetGravity(Physics.gravity.y * 4);
            this.walkSpeed = 2;
        }

        if (!_nt)
        {
            _nt = GetComponent<NetworkTransform>();
        }
        // Animation on the shared UI energy bar, played when a run or jump lacks energy.
        energyBarAnimation = UIStuff.energyBar.GetComponent<Animation>();
        myPlayer = GetComponent<Player>();
    }

    /// <summary>
    /// Public so a settings change can reapply it. Vertical look is 5 times the stored value and
    /// horizontal look is 6 times; a missing key reads as 0, which stops looking.
    /// </summary>
    public void SetSensitivity()
    {
        this.ySensitivity = 5 * PlayerPrefs.GetFloat("ViewSensitivity");
        this.xSensitivity = 6 * PlayerPrefs.GetFloat("ViewSensitivity");
    }
    public override void Render()
    {
        // Remote copies always animate. The local player animates only while alive and with chat
        // closed or on-screen input active; otherwise every movement bool is cleared.
        if (!Object.HasInputAuthority || !CommonVars.died && (CommonVars.inputManager.onScreenInput || !CommonVars.chatOpen))
        {
            // MovementInput.x carries the forward/backward sign, and y carries the right/left
            // sign.
            skinLoader.myAnimator.SetBool("forward", MovementInput.x > 0);
            skinLoader.myAnimator.SetBool("backward", MovementInput.x < 0);
            skinLoader.myAnimator.SetBool("right", MovementInput.y > 0);
            skinLoader.myAnimator.SetBool("left", MovementInput.y < 0);
            skinLoader.myAnimator.SetBool("run", running && energy > 0.01f);
            // jump stays true for about 0.1 s, so the trigger may be set on several frames in a
            // row.
            if (jump)
                skinLoader.myAnimator.SetTrigger("jump");
        }
        else
        {
            skinLoader.myAnimator.SetBool("forward", false);
            skinLoader.myAnimator.SetBool("backward", false);
            skinLoader.myAnimator.SetBool("right", false);
            skinLoader.myAnimator.SetBool("left", false);
            skinLoader.myAnimator.SetBool("run", false);
        }

    }

    public override void FixedUpdateNetwork()
    {
        // While in a vehicle, the character takes no input and does not move.
        if (Runner && myPlayer && !string.IsNullOrEmpty(myPlayer.inAVehicle))
            return;

        // Input is processed only on forward ticks with the KCC enabled; otherwise the networked
        // direction is replayed below.
        if (GetInput(out InputData data) && CommonVars.netRunner.IsForward && _ncc.enabled)
        {
            // Cleared each tick so the held keys sum up afresh.
            direction = default;

            // Copy previous state
            _previousInputActions = data.Preprocess(_previousInputActions);

            if (!CommonVars.paused)
            {
                if (CommonVars.inputManager.onScreenInput || !CommonVars.chatOpen)
                {
                    // Look rotation is applied only for the local player with the backpack and
                    // emote panels closed, from the touchpad or the mouse.
                    if (Object.HasInputAuthority && !UIStuff.backpackPanel.activeInHierarchy && !UIStuff.emotePanel.activeInHierarchy && _ncc.enabled)
                    {
                        if (CommonVars.inputManager.onScreenInput)
                        {
                            _ncc.AddLookRotation(-ySensitivity * UltimateTouchpad.GetVerticalAxis("Camera"), xSensitivity * UltimateTouchpad.GetHorizontalAxis("Camera"));
                        }
                        else
                        {
                            _ncc.AddLookRotation(-ySensitivity * Input.GetAxis("Mouse Y"), xSensitivity * Input.GetAxis("Mouse X"));
                        }
                            
                    }
                }
            }

            if (!Object.HasInputAuthority || !CommonVars.died)
            {
                if (!Object.HasInputAuthority || CommonVars.inputManager.onScreenInput || !CommonVars.chatOpen)
                {
                    // Later blocks overwrite MovementInput. With FORWARD and BACKWARD both held,
                    // the direction cancels to zero but MovementInput ends as (-1,0) unless a side
                    // key is held.
                    if (data.GetState(InputState.FORWARD))
                    {
                        if (data.GetState(InputState.LEFT))
                            MovementInput = new Vector2(1, -1);
                        else if (data.GetState(InputState.RIGHT))
                            MovementInput = new Vector2(1, 1);
                        else
                            MovementInput = new Vector2(1, 0);

                        camShake.SetFloat("Shake", 1);
                        // Each key adds a unit axis, so opposite keys cancel; normalization below
                        // keeps diagonals from being faster.
                        direction += TransformLocal ? transform.forward : Vector3.forward;
                    }

                    if (data.GetState(InputState.BACKWARD))
                    {
                        if (data.GetState(InputState.LEFT))
                            MovementInput = new Vector2(-1, -1);
                        else if (data.GetState(InputState.RIGHT))
                            MovementInput = new Vector2(-1, 1);
                        else
                            MovementInput = new Vector2(-1, 0);

                        camShake.SetFloat("Shake", 1);
                        direction -= TransformLocal ? transform.forward : Vector3.forward;
                    }

                    if (data.GetState(InputState.LEFT))
                    {
                        if (data.GetState(InputState.FORWARD))
                            MovementInput = new Vector2(1, -1);
                        else if (data.GetState(InputState.BACKWARD))
                            MovementInput = new Vector2(-1, -1);
                        else
                            MovementInput = new Vector2(0, -1);

                        camShake.SetFloat("Shake", 1);
                        direction -= TransformLocal ? transform.right : Vector3.right;
                    }

                    if (data.GetState(InputState.RIGHT))
                    {
                        if (data.GetState(InputState.FORWARD))
                            MovementInput = new Vector2(1, 1);
                        else if (data.GetState(InputState.BACKWARD))
                            MovementInput = new Vector2(-1, 1);
                        else
                            MovementInput = new Vector2(0, 1);

                        camShake.SetFloat("Shake", 1);
                        direction += TransformLocal ? transform.right : Vector3.right;
                    }

                    if (!data.GetState(InputState.FORWARD) && !data.GetState(InputState.BACKWARD) && !data.GetState(InputState.RIGHT) && !data.GetState(InputState.LEFT))
                    {
                        MovementInput = Vector2.zero;
                        camShake.SetFloat("Shake", 0);
                    }
                    else if (!camShake.enabled && !lerp)
                    {
                        FadeOut();
                    }

                    running = data.GetState(InputState.RUN);

                    // Running counts only while actually moving. With a cost of 0.02 per second, a
                    // full bar lasts 50 s.
                    if (running && direction.magnitude != 0)
                    {
                        if (energy > 0)
                        {
                            camShake.SetFloat("Shake", 2);
                            // Energy is checked before this subtraction, so it can end slightly
                            // below 0.
                            energy -= CommonVars.netRunner.DeltaTime * energyConsumptionSpeed;
                            if (Object.HasInputAuthority)
                            {
                                UIStuff.energyBar.fillAmount = energy;
                                UIStuff.energyPercentage.text = (energy * 100).ToString("N0") + "%";
                            }
                            characterSpeed = walkSpeed * 2.5f;
                        }
                        else if (Object.HasInputAuthority && !energyBarAnimation.isPlaying)
                        {
                            energyBarAnimation.Play();
                            characterSpeed = walkSpeed;
                        }
                        else
                            characterSpeed = walkSpeed;
                    }
                    else
                    {
                        // When not running, or running in place, energy regenerates toward 1.
                        if (energy < 1)
                        {
                            // Any direction held keeps the shake on; it is set only when it is not on yet.
                            if (data.GetState(InputState.FORWARD) || data.GetState(InputState.BACKWARD) || data.GetState(InputState.RIGHT) || data.GetState(InputState.LEFT))
                            {
                                if (camShake.GetFloat("Shake") != 1) camShake.SetFloat("Shake", 1);
                            }
                            else if (camShake.GetFloat("Shake") != 0)
                            {
                                camShake.SetFloat("Shake", 0);
                                // Stops any sway fade in progress.
                                lerp = false;
                            }


                            energy += CommonVars.netRunner.DeltaTime * energyRegenSpeed;
                            if (Object.HasInputAuthority)
                                UIStuff.energyBar.fillAmount = energy;
                            if (energy > 1)
                            {
                                energy = 1;
                            }
                            if (Object.HasInputAuthority)
                                UIStuff.energyPercentage.text = (energy * 100).ToString("N0") + "%";
                        }
                        characterSpeed = walkSpeed;
                    }

                    // A zero direction stays zero when normalized.
                    direction = direction.normalized;

                    MovementDirection = direction;


                    // A jump needs more than 0.26 energy and costs 0.25. Without the KCC, it adds
                    // the up axis after normalization, so the vector can exceed length 1.
                    if (data.GetAction(InputAction.JUMP) && !jumpCooldown)
                    {
                        if (_ncc.enabled)
                        {
                            if (energy > .26f)
                            {
                                energy -= 0.25f;
                                jump = true;
                                jumpImpulse = 4;
                                StartCoroutine(JumpCooldown());
                            }
                            else if (Object.HasInputAuthority)
                            {
                                energyBarAnimation.Play();
                            }
                        }
                        else
                            direction += TransformLocal ? transform.up : Vector3.up;
                    }
                }
                else
                {
                    camShake.SetFloat("Shake", 0);
                }
            }
            else
            {
                camShake.SetFloat("Shake", 0);
            }
        }
        else
        {
            // characterSpeed keeps its last computed value here.
            direction = MovementDirection;
        }


        if (_ncc.enabled)
        {
            // jumpImpulse stays at 4 until the coroutine clears it, so it is passed on every tick
            // of that 0.1 s window.
            _ncc.Move(direction * characterSpeed, jumpImpulse);
        }
        else
            transform.position += direction * Speed * Runner.DeltaTime;
    }
    
    /// <summary>
    /// Runs as a local Unity coroutine, not as networked state: it clears jump and the impulse,
    /// then after CommonVars.oneSec allows jumping again.
    /// </summary>
    private IEnumerator JumpCooldown()
    {
        jumpCooldown = true;
        yield return jumpWait;
        jump = false;
        jumpImpulse = 0;
        yield return CommonVars.oneSec;
        jumpCooldown = false;
    }
}
