/*
 * Runs the player character of a rope-swinging runner as a state machine. Each Update calls
 * whichever behaviour the DoAction delegate holds: wait, run, fly, swing, static animation, speed
 * boost, air finish, ground end or void. The SetMode methods swap that delegate and set the
 * matching animator parameters. Before the behaviour runs, Update picks a grip candidate from the
 * shared in-range list and hands grip highlights over. After it, the frame's movement is stored in
 * deltaPosition, which bouncing, swing-direction detection and boost exit read. LateUpdate sweeps
 * a ray from the previous position to stop at obstacles, while Die, Revive and ResetCharacter tie
 * the state to the UI, sound, ad prompts and camera field-of-view coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.NiceVibrations;
using UnityEngine;

public class MainCharacter : Character
{

    /// <summary>
    /// Static, so it is shared by every instance and outlives a level reload. This class only reads
    /// it, through the front and back closest-grip searches that run every frame.
    /// </summary>
    public static List<Grip> inRangeGrips = new List<Grip>();

    /// <summary>
    /// Assigned in Awake, so if more than one instance exists, the one that woke last wins.
    /// </summary>
    public static MainCharacter Instance { get; private set; }
    [field: SerializeField] public MeshRenderer Crown { get; private set; }

    [Header("References")]
    [SerializeField] private MainCamera mainCamera;
    [SerializeField] private Transform ground;
    [SerializeField] private LineRenderer rope;
    [SerializeField] private LayerMask environementLayer;
    [SerializeField] private LayerMask groundLayer;

    [Header("Respawn")]
    [SerializeField][Range(5, 100)] private float reviveHeight = 100;
    [Header("Ad")]
    public PossiblePause deathPauseIfAd;
    public class PossiblePause
    {
        public bool shouldPause;
        public PossiblePause(bool shouldDirectlyPause) { shouldPause = shouldDirectlyPause; }
    }

    /// <summary>
    /// Raised on every death, before the skip-level, revive or interstitial branch is chosen.
    /// </summary>
    public event System.Action<PossiblePause> OnCouldDie;
    public event System.Action<bool> OnDie;
    public event System.Action OnPlayerGroundVictory;
    public event System.Action OnPlayerGroundDefeat;

    public Grip CurrentGrip { get; private set; }
    public Grip NearestGrip { get; private set; }

    /// <summary>
    /// Captured once in Awake. ResetCharacter returns here, Revive reuses its x, and Die measures
    /// level progress from its z.
    /// </summary>
    public Vector3 startPosition { get; private set; }
    /// <summary>
    /// Counts deaths since the last reset; the fourth death resets it to zero and offers a level
    /// skip instead of a revive.
    /// </summary>
    private int deathCountOnCurrentLevel = 0;
    private bool alreadyAskedRevive = false;

    [Header("Max speed")]
    [SerializeField][Range(2000, 6000)] private float maxSwingSpeed = 4000;

    [Header("Grip selection")]
    [SerializeField][Range(0, 1)] private float gripBackRatio = 0.25f;

    [Header("Physics Move")]
    [SerializeField] private float baseRopeSpeed = 800;
    [SerializeField] private float speedBonusPerAngle = 0.71f;
    /// <summary>
    /// Clamp range for the base release impulse computed in GetImpulse before any stacked bonus is
    /// added.
    /// </summary>
    [SerializeField] private Vector2 minMaxAirImpulse = new Vector2(10, 40);
    /// <summary>
    /// Clamp range for the angle to the grip before it is turned into rope acceleration while the
    /// button is held.
    /// </summary>
    [SerializeField] private Vector2 minMaxAngularSpeed = new Vector2(-30, 30);
    /// <summary>
    /// Clamp range for the bounce speed computed from the last frame's displacement in
    /// SetModeBounce.
    /// </summary>
    [SerializeField] private Vector2 minMaxBounceImpulse = new Vector2(0, 0);
    [SerializeField] private float airImpulse = 100;
    [SerializeField] private float bounceImpulse = 300;
    /// <summary>
    /// Used as the downward acceleration in every airborne mode: fly, speed boost and air finish.
    /// </summary>
    [field: SerializeField] public float gravity { get; private set; } = 11.772f;
    /// <summary>
    /// Target magnitude that the rope speed is pulled toward while swinging, at stabilizationSpeed
    /// units per second, whatever the swing direction.
    /// </summary>
    [SerializeField] private float stabilization = 2500;
    [SerializeField] private float stabilizationSpeed = 500;

    /// <summary>
    /// Velocity state carried between frames by Mathf.SmoothDampAngle in DoActionSwing.
    /// </summary>
    private float rotationVelocity;

    [Header("Rotations")]
    [SerializeField] private float fallRotationSpeed = 5;
    [SerializeField] private float airRotationSpeed = 5;
    [SerializeField] private float airToRopeRotationSpeed = 5;
    private float smoothTimeRotation = 0.2f;

    [Header("Animation")]
    [SerializeField] private float angleRopeAnimVariation = 20;

    [Header("Run")]
    [SerializeField] private float runSpeed = 5;
    [SerializeField] private float runSpeedPlatform = 5;
    /// <summary>
    /// How far ahead of the running character the ground probe is cast; the jump starts when no
    /// environment lies under that point.
    /// </summary>
    [SerializeField] private float jumpDistanceBeforeFalling = 5;
    /// <summary>
    /// Written into ropeSpeed when a run ends in a jump.
    /// </summary>
    [SerializeField] private float jumpForce = 10;
    [Header("Input Delay")]
    [SerializeField][Range(.1f, 1f)] private float jumpInputDelay = 0.5f;

    [Header("Impulse Bonus")]
    [SerializeField] private float impulseBonus = 0;
    [SerializeField] private float stackCount = 0;
    [SerializeField] private Vector2 minMaxBoostAngle = Vector2.zero;
    private float currentImpulseBonus = 0;

    /// <summary>
    /// Forward speed, in units per second along z, above which SpeedEffect widens the field of view
    /// to speedFov.
    /// </summary>
    [SerializeField][Range(30, 60)] private float minimalSpeedForParticles = 45;
    [SerializeField][Range(20, 150)] private float speedFov = 70;
    [SerializeField][Range(.1f, 1f)] private float transitionDuration = .5f;
    /// <summary>
    /// SpeedEffect samples the forward distance only once every this many frames, measured against
    /// the time accumulated since the last sample.
    /// </summary>
    [SerializeField][Range(3, 20)] private int frameModulo = 5;
    [Header("Speed Particles")]
    [SerializeField] private ParticleSystem speedParticles1;
    [SerializeField] private ParticleSystem speedParticles2;
    [SerializeField] private ParticleSystem speedParticles3;
    /// <summary>
    /// PlaySpeedEffect indexes trail_speed_particles at 0, 1 and 2, so tiers 1 to 4 need that array
    /// to hold at least three entries.
    /// </summary>
    [SerializeField] private ParticleSystem[] boostParticles;
    [SerializeField] private ParticleSystem[] trail_speed_particles;

    /// <summary>
    /// Sampling state for SpeedEffect: frames and seconds since the last sample, and the z reached
    /// at that sample.
    /// </summary>
    private int frameCount = 0;
    private float elapsedSinceModulo = 0;
    private float lastModuloFramePosition = 0;
    private float defaultFov;
    private Coroutine currentFovCoroutine = null;
    /// <summary>
    /// True while a LerpFOVvalue coroutine runs; it stops SpeedEffect from starting a competing
    /// transition.
    /// </summary>
    private bool swappingFOV = false;

    private ParticleSystem currentSpeedEffect;
    private ParticleSystem currentTrailSpeedEffect;

    /// <summary>
    /// Current per-frame behaviour. Only the SetMode methods and SetModeFlyAfterStaticAnim assign
    /// it, and Update calls it unconditionally, so a mode must be set before the first Update.
    /// </summary>
    private System.Action DoAction;
    /// <summary>
    /// Signed rope speed: SetModeSwing makes it negative for a clockwise grab, and SetModeBounce
    /// flips its sign while swinging.
    /// </summary>
    private float ropeSpeed = 0;

    private Vector3 lastPosition;
    /// <summary>
    /// Displacement over the last swinging frame. Its direction becomes the release direction and
    /// its length feeds the release impulse in GetImpulse.
    /// </summary>
    private Vector3 lastSwingDirection;

    /// <summary>
    /// Transform that DoActionStaticAnim glues the character to, together with the local offset
    /// recorded in SetModeAnimStatic.
    /// </summary>
    private Transform targetfollow = null;
    private Vector3 targetFollowOffset = Vector3.zero;
    /// <summary>
    /// Velocity integrated by the airborne modes. The swing mode does not change it, so a release
    /// with no impulse keeps the pre-grab velocity.
    /// </summary>
    private Vector3 airVelocity;
    private Vector3 acceleration;
    /// <summary>
    /// World-space movement of the whole last frame, written in Update after DoAction runs.
    /// </summary>
    private Vector3 deltaPosition;

    /// <summary>
    /// Boost timing uses scaled Time.time, unlike the bounce and grab timers, which use
    /// Time.timeSinceLevelLoad.
    /// </summary>
    private float speedBoostStartTime = 0;
    private float speedBoostDuration = 0;
    [HideInInspector] public bool b_isInBoostState = false;

    [HideInInspector] public bool isLooping = false;
    public bool CanTrigger { get; set; } = true;
    public bool isRunning { get; set; }
    public bool IsInvincible { get; private set; } = false;
    public bool IsVictory { get; private set; } = false;
    public bool HasFinished { get; set; } = false;

    private Vector3 previousFramePosition;

    public event System.Action OnSpeedBoostTaken;
    public event System.Action<int> OnPerfectBoostTaken;
    public System.Action OnGripTaken;
    public System.Action OnBounce;

    public bool isPortal = false;
    public bool isPlatform = false;
    /// <summary>
    /// Time of the last bounce. A grab requested within 0.2 seconds of it is deferred until that
    /// window ends.
    /// </summary>
    private float f_timer_bounce_swing;


    /// <summary>
    /// Character position in targetfollow's local space, recorded once in SetModeAnimStatic and
    /// reapplied every frame.
    /// </summary>
    private Vector3 pos_spirale_local_offset;
    public Vector3 rotToAlignSpline = Vector3.zero;

    /// <summary>
    /// Time the current grab began. Releasing within 0.1 seconds of it keeps the old velocity
    /// instead of computing a release impulse.
    /// </summary>
    private float f_set_mode_swing_time = 0;
    /// <summary>
    /// SnapToPositionPortal sets the camera to the first mask for 0.3 seconds and then to the
    /// second.
    /// </summary>
    public LayerMask CullingMaskWithoutVisual;
    public LayerMask CullingMashWithVisual;

    private void Awake()
    {
        // Captures the camera's starting field of view as the value the speed effects return to.
        Instance = this;
        previousFramePosition = transform.position;
        startPosition = transform.position;
        defaultFov = Camera.main.fieldOfView;
        lastModuloFramePosition = transform.position.z;
    }

    void Start()
    {
        // The rope line has exactly two points, at the hand and at the grip; every rope reset
        // writes both.
        ropeSpeed = baseRopeSpeed;
        rope.positionCount = 2;
    }

    /// <summary>
    /// Clears state that belongs to a mode which is no longer active, so flags cannot leak across
    /// mode changes.
    /// </summary>
    private void BooleanChecks()
    {
        if (isRunning && DoAction != DoActionRun)
        {
            isRunning = false;
        }
        // Invincibility and the boost flag exist only during the speed-boost mode.
        if (DoAction != DoActionSpeedBoost)
        {
            IsInvincible = false;
            b_isInBoostState = false;
        }
        // Speed particles may keep playing in flight after a boost release, but stop in any other
        // mode.
        if (DoAction != DoActionFly && DoAction != DoActionSpeedBoost)
        {
            if (currentSpeedEffect != null && currentSpeedEffect.isPlaying)
            {
                currentSpeedEffect.Stop();
            }
            if (currentTrailSpeedEffect != null && currentTrailSpeedEffect.isPlaying)
            {
                currentTrailSpeedEffect.Stop();
            }
        }
    }

    void Update()
    {
        BooleanChecks();

        // Picks this frame's grip candidate from the in-range list, before the current behaviour
        // runs, so a click in DoActionFly uses an up-to-date NearestGrip.
        Grip currentGrip = GetCurrentGrip();
        bool resetGrip = false;

        // Outside the swing mode, the grip held last is released. Its highlight comes back only if
        // it is also this frame's candidate.
        if (DoAction != DoActionSwing && CurrentGrip != null)
        {
            if (CurrentGrip == currentGrip)
            {
                CurrentGrip.ToggleVisual(enabled: true);
            }
            else
            {
                CurrentGrip.ToggleVisual(false);
            }
            resetGrip = true;
        }

        // Moves the highlight from the old candidate to the new one. The held grip is skipped,
        // since SetModeSwing turned its highlight off.
        if (currentGrip && currentGrip != NearestGrip)
        {
            if (NearestGrip && NearestGrip != CurrentGrip)
            {
                NearestGrip.ToggleVisual(false);
            }
            NearestGrip = currentGrip;
            if (NearestGrip && NearestGrip != CurrentGrip)
            {
                NearestGrip.ToggleVisual(enabled: true);
            }
        }
        else if (!currentGrip && NearestGrip)
        {
            if (NearestGrip != CurrentGrip)
            {
                NearestGrip.ToggleVisual(false);
            }
            NearestGrip = null;
        }

        // Cleared only after the comparisons above, which still need the released grip.
        if (resetGrip)
        {
            CurrentGrip = null;
        }

        // The behaviour may switch DoAction to another mode, which takes effect on the next frame.
        DoAction();

        // Measured after the behaviour, so it covers all movement done this frame, including any
        // mode switch.
        deltaPosition = transform.position - lastPosition;
        lastPosition = transform.position;

        // Keyboard shortcuts: A drops the character into ragdoll and void mode, and Q moves it 100
        // units forward.
        if (Input.GetKeyDown(KeyCode.A))
        {
            EnableRagdoll();
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            transform.position += Vector3.forward * 100;
        }
    }

    private void LateUpdate()
    {
        // While invincible or while triggers are off, only the sweep origin is updated, so the
        // next sweep does not span the skipped frames.
        if (IsInvincible || !CanTrigger)
        {
            previousFramePosition = transform.position;
            return;
        }

        // Casts along the segment travelled since the last LateUpdate, so a fast character cannot
        // pass through a thin obstacle between two frames.
        RaycastHit[] ctHit = Physics.RaycastAll(previousFramePosition, transform.position - previousFramePosition, Vector3.Distance(transform.position, previousFramePosition), LayerMask.GetMask("Environement"));
        if (ctHit.Length > 0)
        {
            foreach (RaycastHit oneHit in ctHit)
            {
                if (oneHit.collider.GetComponent(typeof(Obstacle)) != null)
                {
                    // Pins the character to the first Obstacle hit in the returned array and
                    // ignores any further hits.
                    transform.position = oneHit.point;
                    break;
                }
            }
        }

        previousFramePosition = transform.position;
    }

    /// <summary>
    /// Every frameModulo frames, compares the z distance covered to minimalSpeedForParticles times
    /// the elapsed time. With 5 frames at 60 fps, about 0.083 s, and a threshold of 45, at least
    /// about 3.75 units are needed to switch to speedFov. Otherwise the view returns to the
    /// default.
    /// </summary>
    void SpeedEffect()
    {
        frameCount++;
        elapsedSinceModulo += Time.deltaTime;

        if (frameCount % frameModulo == 0)
        {
            if (transform.position.z - lastModuloFramePosition >= minimalSpeedForParticles * elapsedSinceModulo && !swappingFOV)
            {
                // Starts a transition only when the current view differs from the target by more
                // than one degree, so a view already at the target is left alone.
                if (System.Math.Abs(Camera.main.fieldOfView - speedFov) > 1f)
                {
                    if (currentFovCoroutine != null)
                    {
                        StopCoroutine(currentFovCoroutine);
                    }
                    swappingFOV = true;
                    currentFovCoroutine = StartCoroutine(LerpFOVvalue(Camera.main.fieldOfView, speedFov, transitionDuration));
                }
            }
            else if (transform.position.z - lastModuloFramePosition < minimalSpeedForParticles * elapsedSinceModulo && !swappingFOV)
            {
                if (System.Math.Abs(Camera.main.fieldOfView - defaultFov) > 1f)
                {
                    if (currentFovCoroutine != null)
                    {
                        StopCoroutine(currentFovCoroutine);
                    }
                    swappingFOV = true;
                    currentFovCoroutine = StartCoroutine(LerpFOVvalue(Camera.main.fieldOfView, defaultFov, transitionDuration));
                }
            }
            // The sample window restarts whether or not a transition began.
            lastModuloFramePosition = transform.position.z;
            frameCount = 0;
            elapsedSinceModulo = 0;
        }
    }

    /// <summary>
    /// Linear field-of-view blend over time seconds, measured in time since level load. The final
    /// assignment lands exactly on end and frees swappingFOV; if the coroutine is stopped early,
    /// the flag stays set.
    /// </summary>
    private IEnumerator LerpFOVvalue(float start, float end, float time)
    {
        float startTime = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad < startTime + time)
        {
            Camera.main.fieldOfView = Mathf.Lerp(start, end, (Time.timeSinceLevelLoad - startTime) / time);
            yield return null;
        }
        Camera.main.fieldOfView = end;
        swappingFOV = false;
    }

    void ResetSpeedEffect()
    {
        if (currentFovCoroutine != null)
        {
            StopCoroutine(currentFovCoroutine);
        }
        // Set before starting, like SpeedEffect does, so SpeedEffect holds off until the return to
        // defaultFov completes.
        swappingFOV = true;
        currentFovCoroutine = StartCoroutine(LerpFOVvalue(Camera.main.fieldOfView, defaultFov, transitionDuration));
    }

    private void SetModeWait()
    {
        // Rebind resets the animator to its default pose and state before waiting.
        sc_CharSkel_current.animator.Rebind();
        DoAction = DoActionWait;
    }

    public void SetModeRun(bool _is_platform = false)
    {
        isPlatform = _is_platform;
        sc_CharSkel_current.animator.SetTrigger("run");
        sc_CharSkel_current.animator.SetBool("isAirborne", false);
        DoAction = DoActionRun;
    }

    private void SetModeFlyInputSoon(Vector3 impulse)
    {
        if (!UIManager.Instance.TutorialPlayed)
        {
            // Calls PauseGameplay by name after jumpInputDelay, while the jump already proceeds in
            // flight.
            Invoke("PauseGameplay", jumpInputDelay);
        }
        SetModeFly(impulse);
    }
    public void SetModeFly(Vector3 impulse, bool _no_impulse = false)
    {
        // When _no_impulse is true, the velocity from before the grab is kept; DoActionSwing uses
        // this for releases within 0.1 seconds of grabbing.
        if(!_no_impulse) { airVelocity = impulse; }
        acceleration = Vector3.down * gravity;
        DoAction = DoActionFly;
        // Both rope points set to the same position give the line zero length, which hides it.
        rope.SetPosition(0, Vector3.zero);
        rope.SetPosition(1, Vector3.zero);

        sc_CharSkel_current.animator.SetBool("isAirborne", true);
        sc_CharSkel_current.animator.SetBool("isOnRope", false);
        // Uses the movement since the last Update as the initial vertical speed for the animator.
        sc_CharSkel_current.animator.SetFloat("yVelocity", (transform.position - lastPosition).y);
    }

    public void SetModeFlyAfterStaticAnim(Vector3 impulse)
    {
        // Ignored once the air-finish or ground-end sequence has begun, so a static animation
        // ending late cannot relaunch the character.
        if (DoAction == DoActionAirFinish || DoAction == DoActionGroundEnd)
        {
            return;
        }

        targetfollow = null;
        targetFollowOffset = Vector3.zero;
        airVelocity = impulse;
        acceleration = Vector3.down * gravity;
        DoAction = DoActionFly;
        rope.SetPosition(0, Vector3.zero);
        rope.SetPosition(1, Vector3.zero);

        sc_CharSkel_current.animator.SetBool("isAirborne", true);
        sc_CharSkel_current.animator.SetBool("isOnRope", false);
        sc_CharSkel_current.animator.SetFloat("yVelocity", (transform.position - lastPosition).y);
    }

    private void SetModeSwing(Grip grip, bool clockWise)
    {
        // Recorded for DoActionSwing, which checks whether the grab has lasted 0.1 seconds before
        // computing a release impulse.
        f_set_mode_swing_time = Time.timeSinceLevelLoad;

        OnGripTaken?.Invoke();
        CurrentGrip = grip;
        CurrentGrip.ToggleVisual(false, true);
        DoAction = DoActionSwing;

        sc_CharSkel_current.animator.SetBool("isAirborne", false);
        sc_CharSkel_current.animator.SetBool("isOnRope", true);

        // Rope speed scales with the arrival speed: airVelocity of magnitude 50 with a base of 800
        // gives 400, negated for a clockwise grab.
        ropeSpeed = baseRopeSpeed * (airVelocity.magnitude / 100f);
        if (clockWise)
        {
            ropeSpeed *= -1;
        }
        if (SC_SaveManager.saveContainer.b_vibrationsOn)
        {
            MMVibrationManager.Haptic(HapticTypes.MediumImpact);
        }
    }

    public void SetModeBounce(Vector3 direction, bool _b_clamp = false)
    {
        f_timer_bounce_swing = Time.timeSinceLevelLoad;
        OnBounce?.Invoke();
        // On the rope, a bounce reverses the swing and speeds it up by 20 percent, so 500 becomes
        // -600.
        if (DoAction == DoActionSwing)
        {
            ropeSpeed *= -1.2f;
        }
        else
        {
            // In the air, the last frame's movement is reflected about the surface direction, and
            // the speed is that movement's length times bounceImpulse, clamped to
            // minMaxBounceImpulse.
            Vector3 newVelocity = Vector3.Reflect(deltaPosition, direction);
            
            float newMagnitude = deltaPosition.magnitude * bounceImpulse;
            newMagnitude = Mathf.Clamp(newMagnitude, minMaxBounceImpulse.x, minMaxBounceImpulse.y);

            airVelocity = newVelocity.normalized * newMagnitude;
            // The x component is dropped so motion stays in the y-z plane, and with _b_clamp a
            // non-zero bounce is raised to a speed of at least 60.
            airVelocity = new Vector3(0, airVelocity.y, airVelocity.z);
            if(_b_clamp && airVelocity.magnitude < 60)
            {
                airVelocity = airVelocity.normalized * 60;
            }
        }
    }

    public void SetModeAirFinish()
    {
        ResetRope();
        DoAction = DoActionAirFinish;
        sc_CharSkel_current.animator.SetBool("isAirborne", true);
        sc_CharSkel_current.animator.SetBool("isOnRope", false);
    }

    private void SetModeGroundEnd()
    {
        ResetRope();
        DoAction = DoActionGroundEnd;
        // IsVictory must already be set through SetEndStatus; it chooses both the animation and
        // which of the two events fires.
        sc_CharSkel_current.animator.SetBool("isVictory", IsVictory);
        sc_CharSkel_current.animator.SetTrigger("isGrounded");
        if (IsVictory)
        {
            OnPlayerGroundVictory?.Invoke();
        }
        else
        {
            OnPlayerGroundDefeat?.Invoke();
        }
    }

    public void SetModeVoid()
    {
        DoAction = DoActionVoid;
    }

    /// <summary>
    /// Glues the character to a moving transform. The curve type only chooses the rope or airborne
    /// animation flags.
    /// </summary>
    public void SetModeAnimStatic(Transform tFollow, Vector3 offset, Vector3 angleRot, loopingManager.CurveType curveTypeAnimation)
    {
        ResetRope();
        DoAction = DoActionStaticAnim;
        rotToAlignSpline = angleRot;
        switch (curveTypeAnimation)
        {
            case loopingManager.CurveType.Spirale:
                Debug.Log("Spirale");
                sc_CharSkel_current.animator.SetBool("isAirborne", false);
                sc_CharSkel_current.animator.SetBool("isOnRope", true);
                break;
            case loopingManager.CurveType.Looping:
                Debug.Log("Looping");
                sc_CharSkel_current.animator.SetBool("isAirborne", false);
                sc_CharSkel_current.animator.SetBool("isOnRope", true);
                break;
            case loopingManager.CurveType.Toboggant:
                Debug.Log("Toboggant");
                sc_CharSkel_current.animator.SetBool("isAirborne", true);
                sc_CharSkel_current.animator.SetBool("isOnRope", false);
                break;
        }
        targetfollow = tFollow;
        targetFollowOffset = offset;

        // Temporarily moves to target plus offset to record that point in the target's local
        // space, then restores the position; the character jumps there on the first
        // DoActionStaticAnim frame.
        Vector3 pos = transform.position;
        transform.position = targetfollow.position + targetFollowOffset;
        pos_spirale_local_offset = targetfollow.InverseTransformPoint(transform.position);
        transform.position = pos;
    }


    public void SetModeSpeedBoost(Vector3 direction, float speed, float duration)
    {
        // Tier 4 of PlaySpeedEffect gives the boost its own field-of-view pulse and particles.
        PlaySpeedEffect(4);
        IsInvincible = true;
        speedBoostStartTime = Time.time;
        speedBoostDuration = duration;
        airVelocity = direction * speed;
        acceleration = gravity * Vector3.down;
        DoAction = DoActionSpeedBoost;
        rope.SetPosition(0, Vector3.zero);
        rope.SetPosition(1, Vector3.zero);
        sc_CharSkel_current.animator.SetBool("isAirborne", true);
        sc_CharSkel_current.animator.SetBool("isOnRope", false);
        sc_CharSkel_current.animator.SetFloat("yVelocity", (transform.position - lastPosition).y);
        OnSpeedBoostTaken?.Invoke();
        // Stopping the coroutine by name before starting it again restarts the particle timer when
        // boosts chain.
        StopCoroutine("StartBoostParticleCoroutine");
        StartCoroutine("StartBoostParticleCoroutine");
    }


    // ------------------------------------------------------ BEHAVIOURS

    private void DoActionWait()
    {

    }

    private void DoActionRun()
    {
        if (!isPlatform)
        {
            transform.position += Vector3.forward * runSpeed * Time.deltaTime;
        }
        else
        {
            transform.position += Vector3.forward * runSpeedPlatform * Time.deltaTime;
        }

        // Probes straight down from a point jumpDistanceBeforeFalling ahead. If no environment
        // collider lies within 10 units, the run ends in a jump.
        if (!Physics.Raycast(transform.position + Vector3.forward * jumpDistanceBeforeFalling, Vector3.down, out RaycastHit _, 10f, environementLayer))
        {
            sc_CharSkel_current.animator.SetTrigger("jump");
            ropeSpeed = jumpForce;

            // The launch direction is 45 degrees up and forward. With airImpulse 100, the speed is
            // about 33.3, split into roughly 23.6 up and 23.6 forward, and doubled when running on
            // a platform.
            Vector3 tempInput = (Vector3.up + Vector3.forward).normalized / 3 * airImpulse;
            if(!isPlatform)
            {
                tempInput = (Vector3.up + Vector3.forward).normalized / 3 * airImpulse;
            }
            else
            {
                tempInput = (Vector3.up + Vector3.forward).normalized / 3 * airImpulse * 2;
            }
            SetModeFlyInputSoon(tempInput);
            // Platform running lasts only until the next jump; SetModeRun must be called again to
            // re-enable it.
            isPlatform = false;
        }
    }

    private void DoActionFly()
    {
        // Velocity is updated before position each frame, so gravity acts on this frame's
        // movement.
        airVelocity += acceleration * Time.deltaTime;

        if (Input.GetMouseButtonDown(0))
        {
            // During the first tutorial, a click dismisses the tap-to-play pause and also grabs if
            // a grip is in range.
            if (!UIManager.Instance.TutorialPlayed && UIManager.Instance.TutorialRunning)
            {
                UnpauseGameplay();
                if(NearestGrip != null)
                {
                    // The grab goes through a coroutine that is restarted each click, so the
                    // post-bounce delay is enforced and only one pending grab exists.
                    StopCoroutine("DelayedSetModeSwingCoroutine");
                    StartCoroutine("DelayedSetModeSwingCoroutine");
                }
            }
            else if(UIManager.Instance.TutorialPlayed && NearestGrip != null)
            {
                StopCoroutine("DelayedSetModeSwingCoroutine");
                StartCoroutine("DelayedSetModeSwingCoroutine");
            }
        }

        transform.position += airVelocity * Time.deltaTime;

        float yVelocity = (transform.position - lastPosition).y;

        // Pitches the character a little every frame around its right axis, at the fall speed when
        // descending, except during loops.
        if (!isLooping)
        {
            if (yVelocity <= 0)
            {
                transform.rotation = Quaternion.AngleAxis(fallRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
            }
            else
            {
                transform.rotation = Quaternion.AngleAxis(airRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
            }
        }

        sc_CharSkel_current.animator.SetFloat("yVelocity", yVelocity);
    }

    private IEnumerator DelayedSetModeSwingCoroutine()
    {
        // A grab more than 0.2 seconds after the last bounce happens at once; otherwise it waits
        // out the remainder and grabs only if still flying with a grip in range.
        if (Time.timeSinceLevelLoad > f_timer_bounce_swing + 0.2f)
        {
            SetModeSwing(NearestGrip, IsPlayerGoingClockWise(NearestGrip));
        }
        else
        {
            yield return new WaitForSeconds(f_timer_bounce_swing + 0.2f  - Time.timeSinceLevelLoad);
            if (DoAction == DoActionFly && NearestGrip != null)
            {
                SetModeSwing(NearestGrip, IsPlayerGoingClockWise(NearestGrip));
            }
        }
    }

    private void DoActionStaticAnim()
    {
        // Follows the target's rotation, plus a fixed correction angle supplied by the caller.
        transform.rotation = targetfollow.rotation * Quaternion.Euler(rotToAlignSpline);

        transform.position = targetfollow.TransformPoint(pos_spirale_local_offset);

    }

    private void DoActionSwing()
    {
        // Swing inputs
        if (Input.GetMouseButton(0))
        {
            // The radius is floored at 2 so that dividing the rope speed by it cannot give huge
            // angular speeds near the grip.
            float distance = Vector3.Distance(transform.position, CurrentGrip.transform.position);
            distance = distance < 2 ? 2 : distance;
            // The clamped angle to the grip, times speedBonusPerAngle, accelerates the rope each
            // second the button is held.
            float anglePackage = Mathf.Clamp(GetAngleToGrip(), minMaxAngularSpeed.x, minMaxAngularSpeed.y) * speedBonusPerAngle;
            ropeSpeed += anglePackage * Time.deltaTime;
            // Moves the magnitude toward stabilization while keeping the direction. For example,
            // -3000 with a target of 2500, a rate of 500 and 0.02 s per frame becomes -2990.
            float signe = Mathf.Sign(ropeSpeed);
            ropeSpeed = Mathf.Abs(ropeSpeed);
            ropeSpeed = Mathf.MoveTowards(ropeSpeed, stabilization, stabilizationSpeed * Time.deltaTime);
            ropeSpeed *= signe;
            if (System.Math.Abs(ropeSpeed) >= maxSwingSpeed)
            {
                ropeSpeed = Mathf.Sign(ropeSpeed) * maxSwingSpeed;
            }
            // Rope speed divided by the radius gives degrees per second around the grip. At 2500
            // and a radius of 10, that is 250 degrees per second about the world left axis.
            var speedToAngle = ropeSpeed / distance;
            transform.RotateAround(CurrentGrip.transform.position, Vector3.left, speedToAngle * Time.deltaTime);

            lastSwingDirection = transform.position - lastPosition;

            rope.SetPosition(0, sc_CharSkel_current.t_right_hand.position);
            rope.SetPosition(1, CurrentGrip.transform.position);

            Vector3 angleVector = (CurrentGrip.transform.position - transform.position).normalized;

            float angleBetweenPlayerUpAndGrip = Vector3.Angle(transform.up, angleVector);
            // SmoothDampAngle from 0 returns only part of the angle to the grip each frame, so the
            // character's up vector eases toward the rope rather than snapping.
            float smoothAngleRot = Mathf.SmoothDampAngle(0, angleBetweenPlayerUpAndGrip, ref rotationVelocity, smoothTimeRotation);
            Vector3 axis = Vector3.SignedAngle(transform.up, angleVector, Vector3.right) < 0 ? -transform.right : transform.right;
            transform.rotation = Quaternion.AngleAxis(smoothAngleRot, axis) * transform.rotation;

            // Maps the rope angle onto the animator's 0 to 1 blend, using the window described at
            // angleRopeAnimVariation.
            float ropeAngleNormalized = 1f - (GetAngleToGrip() + angleRopeAnimVariation) / (angleRopeAnimVariation * 2f);
            sc_CharSkel_current.animator.SetFloat("ropeAngleNormalized", ropeAngleNormalized);


            return;
        }
        else
        {
            // Releasing the button ends the swing. After 0.1 seconds, the character leaves along
            // the last swing movement with a computed impulse; earlier, the pre-grab velocity is
            // kept.
            if(Time.timeSinceLevelLoad > f_set_mode_swing_time + 0.1f)
            {
                float airImpulseAngleBonus = GetImpulse(GetAngleToGrip());
                Vector3 setModeFlyInput = lastSwingDirection.normalized * airImpulseAngleBonus;
                SetModeFly(setModeFlyInput);
            }
            else
            {
                SetModeFly(Vector3.zero, true);
            }
        }
    }


    private void DoActionAirFinish()
    {
        // Looks 2.65 units down for ground and, on a hit, rests the character exactly 2.65 units
        // above it before switching to the ground-end mode.
        if(Physics.Raycast(transform.position, Vector3.down, out RaycastHit _fhit, 2.65f, groundLayer))
        {
            transform.position = _fhit.point + Vector3.up * 2.65f ;
            SetModeGroundEnd();
            return;
        }

        airVelocity += acceleration * Time.deltaTime;
        transform.position += airVelocity * Time.deltaTime;
        // Height is floored at -19.5 so the finishing fall cannot sink below that level.
        if (transform.position.y < -19.5f)
        {
            transform.position = new Vector3(transform.position.x, -19.5f, transform.position.z);
        }
        float yVelocity = (transform.position - lastPosition).y;
        if (yVelocity <= 0)
        {
            transform.rotation = Quaternion.AngleAxis(fallRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        }
        else
        {
            transform.rotation = Quaternion.AngleAxis(airRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        }

        sc_CharSkel_current.animator.SetFloat("yVelocity", yVelocity);
    }

    private void DoActionGroundEnd()
    {
    }

    private void DoActionVoid()
    {

    }

    private void DoActionSpeedBoost()
    {
        // When the boost duration has passed, flight resumes along the last frame's movement at
        // airImpulse speed. The rest of this method still integrates that new velocity this frame.
        if (speedBoostStartTime + speedBoostDuration <= Time.time)
        {
            Vector3 _input = deltaPosition.normalized * airImpulse;
            SetModeFly(_input);
            IsInvincible = false;
            b_isInBoostState = false;
        }

        airVelocity += acceleration * Time.deltaTime;
        transform.position += airVelocity * Time.deltaTime;
        transform.rotation = Quaternion.AngleAxis(fallRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;

        // A constant negative value keeps the falling animation during the boost.
        float yVelocity = -1;

        sc_CharSkel_current.animator.SetFloat("yVelocity", yVelocity);
    }

    IEnumerator StartBoostParticleCoroutine()
    {
        foreach (ParticleSystem gp in boostParticles)
        {
            gp.Play();
        }
        // The particles outlive the boost by 2 seconds.
        yield return new WaitForSeconds(speedBoostDuration + 2);
        foreach (ParticleSystem gp in boostParticles)
        {
            gp.Stop();
        }
    }

    /// <summary>
    /// Three phases: wait, blend in to maxFov, hold for lerpWaitDuration, then blend out to
    /// initFov, ending exactly on initFov.
    /// </summary>
    IEnumerator LerpFovValue(float currentFov, float maxFov, float initFov
        , float lerpInDuration, float lerpOutDuration, float lerpWaitDuration, float wait_at_start = 0)
    {

        yield return new WaitForSeconds(wait_at_start);
        float startTime = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad < startTime + lerpInDuration)
        {
            Camera.main.fieldOfView = Mathf.Lerp(currentFov, maxFov, (Time.timeSinceLevelLoad - startTime) / lerpInDuration);
            yield return null;
        }

        Camera.main.fieldOfView = maxFov;
        yield return new WaitForSeconds(lerpWaitDuration);
        startTime = Time.timeSinceLevelLoad;

        while (Time.timeSinceLevelLoad < startTime + lerpOutDuration)
        {
            Camera.main.fieldOfView = Mathf.Lerp(maxFov, initFov, (Time.timeSinceLevelLoad - startTime) / lerpOutDuration);
            yield return null;
        }

        Camera.main.fieldOfView = initFov;

    }


    // ------------------------------------------------------ RESPAWN

    private void EnableRagdoll()
    {
        // The animator is turned off and the child rigidbodies are made non-kinematic so physics
        // drives the body; void mode stops all scripted motion.
        sc_CharSkel_current.animator.enabled = false;
        SetBodyKinematic(false);
        SetModeVoid();
    }

    private void DisableRagdoll()
    {
        sc_CharSkel_current.animator.enabled = true;
        SetBodyKinematic(true);
        // Relaunches in flight with the platform jump impulse, about 33 up and 33 forward with
        // airImpulse 100.
        SetModeFly((Vector3.up + Vector3.forward).normalized / 3 * airImpulse * 2);
    }

    private void SetBodyKinematic(bool isKinematic)
    {
        // Includes inactive children, so bodies disabled at this moment are switched too.
        Rigidbody[] childRbs = GetComponentsInChildren<Rigidbody>(true);
        foreach (Rigidbody rb in childRbs)
        {
            rb.isKinematic = isKinematic;
        }
    }
    private void FreezeRagdollPosition()
    {
        Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rb in rbs)
        {
            // Locks every active child body to vertical motion only.
            rb.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        }
    }

    /// <summary>
    /// Returns the character to its start pose and position in wait mode. The sweep origin is
    /// updated last so LateUpdate does not sweep along the teleport.
    /// </summary>
    public void ResetCharacter()
    {
        ResetAlreadyAskedRevive();
        ResetSpeedEffect();
        IsVictory = false;
        HasFinished = false;
        CanTrigger = true;
        sc_CharSkel_current.animator.enabled = true;
        SetBodyKinematic(true);
        ropeSpeed = baseRopeSpeed;
        transform.rotation = Quaternion.identity;
        transform.position = startPosition;
        sc_CharSkel_current.animator.transform.localRotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.rotation = Quaternion.identity;
        // The animated child sits one unit below the root, the same offset Revive and
        // ResetRotationAtPistolEnd apply.
        sc_CharSkel_current.animator.transform.localPosition = Vector3.down;
        mainCamera.InstantTeleport();
        SetModeWait();
        ResetRope();
        currentImpulseBonus = 0;
        b_isInBoostState = false;
        IsInvincible = false;
        previousFramePosition = transform.position;
    }

    private void ResetRope()
    {
        rope.SetPosition(0, Vector3.zero);
        rope.SetPosition(1, Vector3.zero);
    }

    public void Die()
    {
        deathCountOnCurrentLevel++;
        SC_SoundManager.PlaySoundEffect("death", 0.5f);

        // A held grip is dropped and its highlight turned off before the ragdoll starts.
        if (CurrentGrip != null)
        {
            CurrentGrip.ToggleVisual(false, false);
            CurrentGrip = null;
        }
        ResetSpeedEffect();
        ResetRope();
        CanTrigger = false;
        EnableRagdoll();

        deathPauseIfAd = new PossiblePause(false);
        OnCouldDie?.Invoke(deathPauseIfAd);
        // On the fourth death in a level, the count resets and a skip-level prompt appears after
        // one real second.
        if (deathCountOnCurrentLevel >= 4)
        {
            ResetDeathCountOnCurrentLevel();
            StartCoroutine(SkipForAdPostDelay());
        }
        else
        {
            print("Die");
            // Mathf.Lerp from 0 to 1 clamps the level progress to that range. Starting at z 0 with
            // the end at 1000, dying at z 600 gives 0.6, which offers a revive; dying at 400 ends
            // the run.
            if (Mathf.Lerp(0, 1, (transform.position.z - startPosition.z) / (EndLevel.Instance.transform.position.z - startPosition.z)) > 0.5f)
            {
                StartCoroutine(ReviveForAdPostDelay());
            }
            else
            {
                FinishDie(true);
                // Calls a showInters method on the Android activity, through the standard
                // UnityPlayer bridge, right after the death is reported.
                AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                currentActivity.Call("showInters");
            }
        }
    }

    public void FinishDie(bool delayNeeded)
    {
        OnDie?.Invoke(delayNeeded);
    }

    IEnumerator SkipForAdPostDelay()
    {
        // Real-time waits, so the prompt still appears when the time scale is zero.
        yield return new WaitForSecondsRealtime(1);
        UIManager.Instance.DeathReviveSkip.InitButton_SkipLevel();
    }

    IEnumerator ReviveForAdPostDelay()
    {
        yield return new WaitForSecondsRealtime(1);
        UIManager.Instance.DeathReviveSkip.InitButton_Revive();
    }

    public void ResetDeathCountOnCurrentLevel()
    {
        deathCountOnCurrentLevel = 0;
    }

    public void ResetAlreadyAskedRevive()
    {
        alreadyAskedRevive = false;
    }

    public void Revive()
    {
        // Keeps the z reached, takes x from the start and height from the ground plus
        // reviveHeight; DisableRagdoll then relaunches the character in flight.
        transform.position = new Vector3(startPosition.x, Ground.Instance.transform.position.y + reviveHeight, transform.position.z);
        DisableRagdoll();
        CanTrigger = true;
        currentImpulseBonus = 0;
        b_isInBoostState = false;
        IsInvincible = false;
        ResetSpeedEffect();
        ResetRope();
        ropeSpeed = baseRopeSpeed;
        Grip.ResetGrips(true);
        transform.rotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.localRotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.rotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.localPosition = Vector3.down;
        mainCamera.InstantTeleport();
        // Last step, so the obstacle sweep does not run along the revive teleport.
        IgnoreRaycast();
    }

    public IEnumerator WaitTapToPlay()
    {
        // Waits in real time for the tutorial duration, then dismisses the tap-to-play pause.
        yield return new WaitForSecondsRealtime(UIManager.Instance.TutorialDuration);
        UnpauseGameplay();
    }

    private void PauseGameplay()
    {
        UIManager.Instance.StartTapToPlay();
    }

    private void UnpauseGameplay()
    {
        UIManager.Instance.StopTapToPlay();
    }

    private float GetImpulse(float angleToGrip)
    {
        // The base impulse is the last swing movement's length times airImpulse, clamped. A 0.5
        // unit frame move with airImpulse 100 gives 50, clamped to 40 by the default range.
        float impulse = Mathf.Clamp(lastSwingDirection.magnitude * airImpulse, minMaxAirImpulse.x, minMaxAirImpulse.y);
        // A release bonus stacks only when the angle lies between the two window bounds, with x as
        // the upper and y as the lower bound, and the rope speed is positive; any other release
        // resets the stack to zero.
        if (angleToGrip <= minMaxBoostAngle.x && angleToGrip >= minMaxBoostAngle.y && ropeSpeed > 0)
        {
            currentImpulseBonus += impulseBonus;
            currentImpulseBonus = Mathf.Clamp(currentImpulseBonus, 0, impulseBonus * stackCount);
            PlaySpeedEffect(GetImpulseBoostTier(currentImpulseBonus));
        }
        else
        {
            currentImpulseBonus = 0;
        }
        return (impulse + currentImpulseBonus);
    }

    private int GetImpulseBoostTier(float currentImpulse)
    {
        // The tier is the number of stacked bonuses: 20 of accumulated bonus with an impulseBonus
        // of 10 gives tier 2.
        return Mathf.RoundToInt(currentImpulse / impulseBonus);
    }

    private void PlaySpeedEffect(int boostTier)
    {
        // Any playing effect and field-of-view blend is stopped first, so tier 0 only clears
        // effects.
        if (currentSpeedEffect != null && currentSpeedEffect.isPlaying)
        {
            currentSpeedEffect.Stop();
        }
        if (currentTrailSpeedEffect != null && currentTrailSpeedEffect.isPlaying)
        {
            currentTrailSpeedEffect.Stop();
        }

        if (currentFovCoroutine != null)
        {
            StopCoroutine(currentFovCoroutine);
        }

        switch (boostTier)
        {
            // Tiers 1 to 3 scale the peak field of view to 80, 90 and 100 and play matching
            // sounds. Tier 4 is the speed boost: a 0.2 second delay and a slower blend back to 60.
            case 0:
                break;
            case 1:
                currentSpeedEffect = speedParticles1;
                currentTrailSpeedEffect = trail_speed_particles[0];
                speedParticles1.Play();
                trail_speed_particles[0].Play();
                SC_SoundManager.PlaySoundEffect("boost1");
                currentFovCoroutine = StartCoroutine(LerpFovValue(Camera.main.fieldOfView, 80, 60, .3f, .5f, .5f));
                break;
            case 2:
                currentSpeedEffect = speedParticles2;
                currentTrailSpeedEffect = trail_speed_particles[1];
                speedParticles2.Play();
                trail_speed_particles[1].Play();
                SC_SoundManager.PlaySoundEffect("boost2");
                currentFovCoroutine = StartCoroutine(LerpFovValue(Camera.main.fieldOfView, 90, 60, .4f, .5f, .5f));
                break;
            case 3:
                currentSpeedEffect = speedParticles3;
                currentTrailSpeedEffect = trail_speed_particles[2];
                speedParticles3.Play();
                trail_speed_particles[2].Play();
                SC_SoundManager.PlaySoundEffect("boost3");
                currentFovCoroutine = StartCoroutine(LerpFovValue(Camera.main.fieldOfView, 100, 60, .6f, .5f, 1f));
                break;

            case 4:
                currentSpeedEffect = speedParticles2;
                currentTrailSpeedEffect = trail_speed_particles[1];
                speedParticles2.Play();
                trail_speed_particles[1].Play();
                currentFovCoroutine = StartCoroutine(LerpFovValue(Camera.main.fieldOfView, 100, 60, .5f, 1.5f, .5f, 0.2f));
                break;
        }
    }

    public void IgnoreRaycast()
    {
        // Moves the sweep origin to the current position, so the next LateUpdate ignores the jump
        // just made.
        previousFramePosition = transform.position;
    }

    /// <summary>
    /// Lerps to the target in unscaled time, so it moves even while the game is paused. It leaves
    /// the character in void mode, so the caller must set the next mode.
    /// </summary>
    public IEnumerator SnapToPosition(Vector3 targetedPosition, float duration, bool _b_is_canon = false)
    {
        SetModeVoid();
        transform.rotation = Quaternion.identity;
        float elapsedTime = 0;
        Vector3 initPosition = transform.position;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.unscaledDeltaTime;
            transform.position = Vector3.Lerp(initPosition, targetedPosition, elapsedTime / duration);
            yield return null;
        }
        transform.position = targetedPosition;
        if (_b_is_canon)
        {
            SC_SoundManager.PlaySoundEffect("canon");
        }
    }

    public IEnumerator SnapToPositionPortal(Vector3 targetedPosition)
    {
        ResetRope();
        SetModeVoid();
        // The visual layers stay hidden for 0.3 seconds while the character reappears at the exit.
        Camera.main.cullingMask = CullingMaskWithoutVisual;
        isPortal = true;
        transform.rotation = Quaternion.identity;
        Vector3 velocity = airVelocity;
        airVelocity = Vector3.zero;
        transform.position = targetedPosition;
        IgnoreRaycast();
        yield return new WaitForSeconds(.3f);
        Camera.main.cullingMask = CullingMashWithVisual;
        isPortal = false;
        // The exit velocity keeps the entry velocity but is raised to at least 3 upward and 5
        // forward. Flight resumes only if the finishing fall did not start during the wait.
        if (velocity.y < 3f)
        {
            velocity.y = 3f;
        }
        if (velocity.z < 5f)
        {
            velocity.z = 5f;
        }
        if (DoAction != DoActionAirFinish)
        {
            SetModeFly(velocity);
        }
    }

    public void ToggleCrown(bool state)
    {
        Crown.gameObject.SetActive(state);

    }

    // ------------------------------------------------------ COMPONENTS

    private float GetAngleToGrip()
    {
        // Signed angle, around the grip's negative right axis, between the grip-to-character
        // vector and the grip's down direction; it is 0 when the character hangs straight below in
        // the grip's frame.
        return Vector3.SignedAngle(transform.position - CurrentGrip.transform.position, -CurrentGrip.transform.up, -CurrentGrip.transform.right);
    }

    private Grip GetCurrentGrip()
    {
        Grip cGripF = GetCloserGripFront();
        Grip cGripB = GetCloserGripBack();
        // If only one side has a grip, that one is returned.
        if (cGripF == null && cGripB == null)
        {
            return null;
        }

        if (cGripF == null)
        {
            return cGripB ? cGripB : null;
        }

        if (cGripB == null)
        {
            return cGripF ? cGripF : null;
        }


        // Uses squared distances. With the back grip at 3 and the front at 6, the share is 9 out
        // of 45, or 0.2, which is within 0.25 so the back grip is chosen; with 4 and 6 it is 16
        // out of 52, about 0.31, so the front grip is chosen.
        float grip_back_distance = (transform.position - cGripB.transform.position).sqrMagnitude;
        float grip_distances_sum = ((cGripF.transform.position - transform.position).sqrMagnitude + grip_back_distance);
        if (grip_back_distance / grip_distances_sum <= gripBackRatio)
        {
            return cGripB;
        }

        return cGripF;
    }


    private Grip GetCloserGripFront()
    {
        Grip closerGrip = null;
        float distance = float.MaxValue;
        // Scans the shared list. A null or destroyed entry anywhere makes the search return null
        // for this frame.
        for (int i = inRangeGrips.Count - 1; i >= 0; i--)
        {
            if (inRangeGrips[i] == null)
            {
                return null;
            }
            float gripDistance = Vector3.Distance(transform.position, inRangeGrips[i].transform.position);
            // A grip at exactly the character's z counts as a front grip, so the front and back
            // searches never pick the same grip.
            if (gripDistance < distance && transform.position.z <= inRangeGrips[i].transform.position.z)
            {
                closerGrip = inRangeGrips[i];
                distance = gripDistance;
            }
        }
        return closerGrip;
    }

    private Grip GetCloserGripBack()
    {
        Grip closerGrip = null;
        float distance = float.MaxValue;
        for (int i = inRangeGrips.Count - 1; i >= 0; i--)
        {
            if (inRangeGrips[i] == null)
            {
                return null;
            }
            float gripDistance = Vector3.Distance(transform.position, inRangeGrips[i].transform.position);
            if (gripDistance < distance && transform.position.z > inRangeGrips[i].transform.position.z)
            {
                closerGrip = inRangeGrips[i];
                distance = gripDistance;
            }
        }
        return closerGrip;
    }

    private bool IsPlayerGoingClockWise(Grip currentGrip)
    {
        Vector3 posToGrip = currentGrip.transform.position - transform.position;
        // Projects the direction to the grip and the last frame's movement onto the z-y plane.
        Vector2 posToGripCast = new Vector2(posToGrip.z, posToGrip.y);
        Vector2 deltaPositionCast = new Vector2(deltaPosition.z, deltaPosition.y);
        // Plays the grip sound on every call, which happens once per grab.
        SC_SoundManager.PlaySoundEffect("grip");
        if (currentGrip.transform.position.z > transform.position.z)
        {

            if (transform.position.y > currentGrip.transform.position.y)
            {
                // Compares the signed angle from the direction to the grip to the movement against
                // thresholds that depend on where the grip lies. With the grip ahead and below and
                // the character moving forward, the angle is 45, so the grab counts as clockwise.
                return Vector2.SignedAngle(posToGripCast, deltaPositionCast) >= 45;
            }
            else
            {
                return Vector2.SignedAngle(posToGripCast, deltaPositionCast) >= 75;
            }
        }
        else
        {
            if (transform.position.y > currentGrip.transform.position.y)
            {
                return Vector2.SignedAngle(posToGripCast, deltaPositionCast) >= -45;
            }
            else
            {
                return Vector2.SignedAngle(posToGripCast, deltaPositionCast) >= -75;
            }
        }
    }

    public void SetEndStatus(bool victory)
    {
        // Read by SetModeGroundEnd, so it must be set before the finishing fall lands.
        IsVictory = victory;
    }

    public void ResetRotationAtPistolEnd()
    {
        // Clears both the root and the animated child rotations, and restores the child's one unit
        // downward offset.
        transform.localRotation = Quaternion.identity;
        transform.rotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.localRotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.rotation = Quaternion.identity;
        sc_CharSkel_current.animator.transform.localPosition = Vector3.down;
    }
}
