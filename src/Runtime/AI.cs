/*
 * Drives a computer racer that runs forward along +Z, falls under gravity, and swings around grips
 * to cross the level. One delegate holds the current behaviour: the SetMode methods assign it and
 * set animator parameters, and Update calls it every frame before recording the frame's
 * displacement. The bounce, clockwise and boost-exit logic all read that displacement. A static
 * registry lets callers start, reset and retune every instance at once. LateUpdate sweeps a ray
 * along each frame's movement to catch obstacles, and grip candidates come from a list filled from
 * outside through UpdateInRangeGrips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// All state changes go through the SetMode methods, so any new behaviour should get a SetMode
/// method and a DoAction method in the same way.
/// </summary>
public class AI : Character
{
    #region Editor

    [Header("Max speed")]
    [SerializeField, Range(2000, 6000)]
    private float maxSwingSpeed = 4000;


    [Header("Grip selection")]
    [SerializeField, Range(0f, 1f)]
    private float gripBackRatio = 0.25f;

    [field: Header("Difficulty Multipliers")]
    [field: SerializeField]
    public float speedMultiplier { get; private set; } = 1;
    [field: SerializeField]
    public float battleSpeedMultiplier { get; private set; } = 1;
    [field: SerializeField, Range(1f, 2f)]
    public float battleSpeed { get; private set; } = 1.3f;
    [field: SerializeField, Range(1f, 2f)]
    public float catchupSpeed { get; private set; } = 1.8f;

    [Header("Physics Movements")]
    [SerializeField] private float baseRopeSpeed = 800f;
    /// <summary>
    /// Rope speed added per second for each degree of clamped grip angle.
    /// </summary>
    [SerializeField] private float speedBonusPerAngle = 0.71f;
    /// <summary>
    /// Clamp range for the release impulse magnitude when a swing turns into flight.
    /// </summary>
    [SerializeField] private Vector2 minMaxAirImpulse = new Vector2(10f, 40f);
    /// <summary>
    /// Clamps the grip angle in degrees before the swing speed bonus: an angle of 45 becomes 30,
    /// adding 30 × 0.71 = 21.3 per second.
    /// </summary>
    [SerializeField] private Vector2 minMaxAngularSpeed = new Vector2(-30f, 30f);
    /// <summary>
    /// Clamp range for the impulse magnitude computed in SetModeBounce.
    /// </summary>
    [SerializeField] private Vector2 minMaxBounceImpulse = new Vector2(0f, 0f);
    [SerializeField] private float airImpulse = 100f;
    [SerializeField] private float bounceImpulse = 300f;
    [SerializeField] private float gravity = 11.772f;
    /// <summary>
    /// Target absolute rope speed that the swing eases toward at stabilizationSpeed per second,
    /// whatever the direction.
    /// </summary>
    [SerializeField] private float stabilization = 2500;
    [SerializeField] private float stabilizationSpeed = 500;

    [Header("Rotations")]
    [SerializeField] private float fallRotationSpeed = 5f;
    [SerializeField] private float airRotationSpeed = 5f;
    [SerializeField] private float airToRopeRotationSpeed = 5f;
    /// <summary>
    /// Smoothing time for SmoothDampAngle when the body's up axis turns toward the grip.
    /// </summary>
    float smoothTimeRotation = 0.2f;

    [Header("Animation")]
    [SerializeField] float angleRopeAnimVariation = 20;

    [Header("Run")]
    [SerializeField] private float runSpeed = 5f;
    /// <summary>
    /// How far ahead of the runner the ground probe is cast; a jump triggers as soon as that point
    /// has no environment below it.
    /// </summary>
    [SerializeField] private float jumpDistanceBeforeFalling = 5f;
    [SerializeField] private float jumpForce = 10f;

    [Header("References")]
    [SerializeField] private Transform ground = null;
    [SerializeField] private LineRenderer rope = null;
    /// <summary>
    /// Used only by the running ground probe; the obstacle sweep in LateUpdate builds its mask from
    /// the layer name instead.
    /// </summary>
    [SerializeField] private LayerMask environementLayer = default;
    [SerializeField] private LayerMask groundLayer = default;

    [Header("AI Params")]
    [SerializeField, Range(-15f, 300f)] private float spawnLocationY = 30;
    /// <summary>
    /// Fraction of the remaining distance to the level end that is added to the spawn Z.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float percentageSpawnLocationZ = 0.1f;
    [SerializeField, Range(50, 100f)] private float defaultInitialOffsetZ = 50;
    [SerializeField, Range(10, 50f)] private float defaultFinalOffsetZ = 10;
    /// <summary>
    /// Bounds of randomAngle, the release angle drawn in UpdateRandomValues.
    /// </summary>
    [SerializeField, Range(1f, 75f)] private float minReleaseAngleLow = 30;
    [SerializeField, Range(1f, 75f)] private float minReleaseAngleHigh = 60;
    /// <summary>
    /// Outer limit of the forward release window in ShouldFly.
    /// </summary>
    [SerializeField, Range(75, 90)] private float maxReleaseAngle = 90;

    /// <summary>
    /// ShouldFly negates these four values. With the defaults, the backward release windows become
    /// grip angles 135 to 180 and -180 to -165.
    /// </summary>
    [SerializeField, Range(-135f, -180f)] private float minReleaseAngleBackJumpBack = -135;
    [SerializeField, Range(-135f, -180f)] private float maxReleaseAngleBackJumpBack = -180;
    [SerializeField, Range(180f, 165f)] private float minReleaseAngleBackJumpFront = 180;
    [SerializeField, Range(180f, 165f)] private float maxReleaseAngleBackJumpFront = 165;

    /// <summary>
    /// randomDistance is drawn within ±25% of this value, so 7.5 to 12.5 by default.
    /// </summary>
    [SerializeField, Range(4f, 12f)] private float minimalDistanceToGrip = 10f;
    [SerializeField, Range(0.01f, 1)] private float minGrippedDuration = 0.4f;
    [SerializeField, Range(1f, 10)] private float maxGrippedDuration = 5f;
    [SerializeField, Range(0.1f, 1)] private float minFlyingDuration = 0.2f;
    /// <summary>
    /// Positive rope speed needed for a forward release; the back-jump threshold below is its
    /// negative counterpart.
    /// </summary>
    [SerializeField, Range(150f, 1500f)] private float minimalSpeedToRelease = 500;
    [SerializeField, Range(-150f, -1500f)] private float minimalSpeedToReleaseBackJump = -500;

    [Header("When To Start")]
    [SerializeField] private bool minPlayerDistanceNeeded = default;

    [Header("AI End Offset")]
    [SerializeField, Range(0f, 20)] private float endSideOffset = 9f;
    /// <summary>
    /// ReadyUp waits while this AI leads the main character by more than this many pattern lengths.
    /// </summary>
    [SerializeField, Range(0.1f, 15f)] private float maxPatternsToPlayer = 1f;

    [field: SerializeField]
    public bool collideWithObstacles { get; private set; }
    /// <summary>
    /// Cleared by ResetCharacter.
    /// </summary>
    public bool HasFinished { get; set; }
    [field: SerializeField]
    public bool takeBoosts { get; private set; }

    #endregion


    /// <summary>
    /// Registry of live instances: Awake adds without duplicates, and OnDestroy removes so the
    /// static loops never reach a destroyed AI.
    /// </summary>
    public static List<AI> members = new List<AI>();

    /// <summary>
    /// The gap is the main character's Z minus this AI's Z, positive when the AI trails. With
    /// pattern length 100, catch-up distance 3 and sweet spot (1,2): a gap of 350 picks
    /// catchupSpeed, 150 picks battleSpeed, and 50 or 250 reset to 1. Exact boundary values also
    /// fall through to 1.
    /// </summary>
    public static void UpdateBattleSpeedMultipliers(Vector2 battleSweetspotInPatterns, float catchupDistanceInPatterns)
    {
        foreach (var member in members)
        {
            if(MainCharacter.Instance.transform.position.z - member.transform.position.z > catchupDistanceInPatterns * PatternManager.Instance.patternLengthZ)
            {
                member.battleSpeedMultiplier = member.catchupSpeed;
            }
            else if(MainCharacter.Instance.transform.position.z - member.transform.position.z > battleSweetspotInPatterns.x * PatternManager.Instance.patternLengthZ
                && MainCharacter.Instance.transform.position.z - member.transform.position.z < battleSweetspotInPatterns.y * PatternManager.Instance.patternLengthZ)
            {
                member.battleSpeedMultiplier = member.battleSpeed;
            }
            else
            {
                member.battleSpeedMultiplier = 1;
            }
        }
    }

    public static void UpdateSpeedMultipliers(float value)
    {
        foreach (var member in members)
        {
            member.speedMultiplier = value;
        }
    }

    /// <summary>
    /// Each member either runs at once or polls its distance through ReadyUp; the coroutine handle
    /// is kept so ResetCharacter and Die can stop it.
    /// </summary>
    public static void StartAll()
    {
        foreach (var member in members)
        {
            if (member.minPlayerDistanceNeeded)
            {
                member.readyUpCoroutine = member.StartCoroutine(member.ReadyUp());
            }
            else
            {
                member.SetModeRun();
            }
        }
    }

    public static void ResetAll()
    {
        foreach (var member in members)
        {
            member.ResetCharacter();
        }
    }

    /// <summary>
    /// Replaces each list with a new empty one instead of clearing the shared instance.
    /// </summary>
    public static void ResetInRangeGrips()
    {
        foreach (var member in members)
        {
            member.inRangeGrips = new List<Grip>();
        }
    }

    private float rotationVelocity;
    private Coroutine readyUpCoroutine;
    /// <summary>
    /// Current per-frame behaviour; only the SetMode methods assign it, and Update compares it to
    /// decide which flags to clear.
    /// </summary>
    private Action DoAction;
    /// <summary>
    /// Signed swing speed in distance units per second; a negative value means a clockwise start,
    /// as chosen in SetModeSwing.
    /// </summary>
    private float ropeSpeed;
    /// <summary>
    /// positionCount must be 2 before any SetPosition(0/1) call on the rope. Drawing random values
    /// here gives the grip thresholds a value before the first flight.
    /// </summary>
    private void Awake()
    {
        if (!members.Contains(this))
        {
            members.Add(this);
        }

        previousFramePosition = transform.position;
        ropeSpeed = baseRopeSpeed;
        rope.positionCount = 2;
        UpdateRandomValues();
    }

    private void Start()
    {
        StartCoroutine(LateStart());
    }

    /// <summary>
    /// Waits one frame so the skin component runs its own setup before GenerateRandomSkin.
    /// </summary>
    IEnumerator LateStart()
    {
        yield return null;
        GetComponent<SC_CharacterSkins>().GenerateRandomSkin();
    }

    private Vector3 lastPosition;
    private Vector3 lastSwingDirection;
    private Vector3 airVelocity;
    private Vector3 acceleration;
    /// <summary>
    /// Displacement over the last Update, including the move made by DoAction. Bounce reflection,
    /// the clockwise test and the boost exit all read it.
    /// </summary>
    private Vector3 deltaPosition;
    private float speedBoostStartTime;
    private float speedBoostDuration;
    [HideInInspector]
    public bool b_isInBoostState;

    private float randomAngle;
    private float randomDistance;
    private Grip previousGrip;
    private float beenGripped;
    private float beenFlying;
    /// <summary>
    /// Order matters here. Flags tied to a state are cleared unless that state is active, then the
    /// state runs, then the frame displacement is recorded. DoActionFly's yVelocity therefore
    /// compares against the start-of-frame position.
    /// </summary>
    private void Update()
    {
        if (DoAction != DoActionSpeedBoost)
        {
            IsInvincible = false;
            b_isInBoostState = false;
        }

        // CurrentGrip is non-null only while swinging, which GetAngleToGrip and ShouldFly rely on.
        if(DoAction != DoActionSwing)
        {
            CurrentGrip = null;
        }

        DoAction();
        deltaPosition = transform.position - lastPosition;
        lastPosition = transform.position;
    }

    public Grip CurrentGrip { get; private set; }

    private Vector3 previousFramePosition;
    public bool IsInvincible { get; private set; }

    /// <summary>
    /// Catches obstacles that one frame's movement passed through. When the sweep is skipped, the
    /// previous position still advances, so the next sweep never spans the skipped frames.
    /// </summary>
    private void LateUpdate()
    {
        if (!collideWithObstacles || IsInvincible || !CanTrigger)
        {
            previousFramePosition = transform.position;
            return;
        }

        var currentFrameRays = Physics.RaycastAll(previousFramePosition,
                           transform.position - previousFramePosition,
                           (transform.position - previousFramePosition).magnitude,
                           LayerMask.GetMask("Environement"));
        if (currentFrameRays.Length > 0)
        {
            foreach (var ray in currentFrameRays)
            {
                if (ray.collider.GetComponent(typeof(Obstacle)) != null)
                {
                    // Snaps to the position of the first obstacle found in the hit array and stops
                    // scanning.
                    transform.position = ray.transform.position;
                    break;
                }
            }
        }
        previousFramePosition = transform.position;
    }

    /// <summary>
    /// Rebind resets the animator to its default pose before idling.
    /// </summary>
    private void SetModeWait()
    {
        sc_CharSkel_current.animator.Rebind();
        DoAction = DoActionWait;
    }

    /// <summary>
    /// Redraws randomAngle and randomDistance every second from the first second on; ResetCharacter
    /// and OnDestroy cancel this.
    /// </summary>
    public void SetModeRun()
    {
        InvokeRepeating("UpdateRandomValues", 1f, 1f);
        sc_CharSkel_current.animator.SetTrigger("run");
        DoAction = DoActionRun;
    }

    /// <summary>
    /// Forwards straight to SetModeFly.
    /// </summary>
    void SetModeFlyInputSoon(Vector3 impulse)
    {
        SetModeFly(impulse);
    }

    /// <summary>
    /// Resetting beenFlying makes ShouldSwing refuse grips for minFlyingDuration. The impulse is
    /// scaled by both speed multipliers, and zeroing both rope ends hides the rope.
    /// </summary>
    void SetModeFly(Vector3 impulse)
    {
        beenFlying = 0;
        airVelocity = impulse * speedMultiplier * battleSpeedMultiplier;
        acceleration = Vector3.down * gravity;
        DoAction = DoActionFly;

        rope.SetPosition(0, Vector3.zero);
        rope.SetPosition(1, Vector3.zero);

        sc_CharSkel_current.animator.SetBool("isAirborne", true);
        sc_CharSkel_current.animator.SetBool("isOnRope", false);

        sc_CharSkel_current.animator.SetFloat("yVelocity", (transform.position - lastPosition).y);
    }

    /// <summary>
    /// Rope speed scales with arrival speed: an airVelocity magnitude of 50 with multipliers 1
    /// gives 800 × 0.5 = 400, negated for a clockwise start.
    /// </summary>
    void SetModeSwing(Grip grip, bool clockWise)
    {
        beenGripped = 0;
        CurrentGrip = grip;
        DoAction = DoActionSwing;

        sc_CharSkel_current.animator.SetBool("isAirborne", false);
        sc_CharSkel_current.animator.SetBool("isOnRope", true);

        ropeSpeed = baseRopeSpeed * (airVelocity.magnitude / 100) * speedMultiplier * battleSpeedMultiplier;
        if (clockWise)
        {
            ropeSpeed *= -1;
        }
    }

    /// <summary>
    /// While swinging, a bounce reverses and amplifies the rope speed, so 1000 becomes -1200.
    /// Otherwise the last displacement is reflected about the given normal and scaled by
    /// bounceImpulse, and X is zeroed to keep movement in the YZ plane. The current state is not
    /// changed.
    /// </summary>
    public void SetModeBounce(Vector3 direction)
    {
        if (DoAction == DoActionSwing)
        {
            ropeSpeed *= -1.2f;
            return;
        }

        var reflectedVelocity = Vector3.Reflect(deltaPosition, direction);
        var impulse = deltaPosition.magnitude * bounceImpulse;
        impulse = Mathf.Clamp(impulse, minMaxBounceImpulse.x, minMaxBounceImpulse.y);
        airVelocity = reflectedVelocity.normalized * impulse;

        airVelocity = new Vector3(0, airVelocity.y, airVelocity.z);
    }

    /// <summary>
    /// Keeps the current airVelocity and acceleration. GoToTheSide is started by name so
    /// ResetCharacter can stop it by the same name.
    /// </summary>
    public void SetModeAirFinish()
    {
        ResetRope();
        DoAction = DoActionAirFinish;
        StartCoroutine("GoToTheSide");
        sc_CharSkel_current.animator.SetBool("isAirborne", true);
        sc_CharSkel_current.animator.SetBool("isOnRope", false);
    }

    void SetModeGroundEnd()
    {
        ResetRope();
        DoAction = DoActionGroundEnd;
        sc_CharSkel_current.animator.SetBool("isVictory", true);
        sc_CharSkel_current.animator.SetTrigger("isGrounded");
    }

    /// <summary>
    /// Empty behaviour used while ragdolled or while SnapToPosition moves the body.
    /// </summary>
    public void SetModeVoid()
    {
        DoAction = DoActionVoid;
    }

    /// <summary>
    /// Unlike SetModeFly, the velocity is not scaled by the speed multipliers. IsInvincible makes
    /// LateUpdate skip the obstacle sweep, and Update keeps it set only while this state is active.
    /// </summary>
    public void SetModeSpeedBoost(Vector3 direction, float speed, float duration)
    {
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
    }

    void DoActionWait()
    {
    }

    /// <summary>
    /// The ground probe casts 10 units down from jumpDistanceBeforeFalling ahead. When it misses,
    /// the jump impulse is (up+forward).normalized/3 × airImpulse; with airImpulse 100 that is
    /// about 23.6 up and 23.6 forward.
    /// </summary>
    void DoActionRun()
    {
        transform.position += Vector3.forward * runSpeed * Time.deltaTime;

        if (!Physics.Raycast(transform.position + Vector3.forward * jumpDistanceBeforeFalling, Vector3.down, out _, 10f, environementLayer))
        {
            sc_CharSkel_current.animator.SetTrigger("jump");
            ropeSpeed = jumpForce;
            var impulse = ((Vector3.up + Vector3.forward).normalized) / 3f * airImpulse;
            SetModeFlyInputSoon(impulse);
        }
    }

    /// <summary>
    /// Velocity is integrated before the grip test. When a swing starts, the position is not moved
    /// that frame. The body then pitches about its right axis at the falling or rising rate.
    /// </summary>
    void DoActionFly()
    {
        beenFlying += Time.deltaTime;

        airVelocity += acceleration * Time.deltaTime;

        var grip = GetCurrentGrip();
        if (grip != null && ShouldSwing(grip))
        {
            SetModeSwing(grip, IsPlayerGoingClockWise(grip));
            return;
        }

        transform.position += airVelocity * Time.deltaTime;

        var yVelocity = (transform.position - lastPosition).y;
        if (yVelocity <= 0f)
        {
            transform.rotation = Quaternion.AngleAxis(fallRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        }
        else
        {
            transform.rotation = Quaternion.AngleAxis(airRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        }

        sc_CharSkel_current.animator.SetFloat("yVelocity", yVelocity);
    }

    /// <summary>
    /// Each frame: release check, then the speed bonus from the grip angle, then easing the
    /// magnitude toward stabilization, then the maxSwingSpeed cap, then an orbit around the grip in
    /// the YZ plane. Angular speed is rope speed over radius, so 2500 at radius 10 turns 250
    /// degrees per second; the radius floor of 2 bounds it near the grip.
    /// </summary>
    void DoActionSwing()
    {
        beenGripped += Time.deltaTime;

        if (ShouldFly())
        {
            // The release impulse comes from the last swing displacement: 0.3 units × 100 = 30,
            // inside the 10 to 40 clamp.
            var impulse = lastSwingDirection.magnitude * airImpulse;
            impulse = Mathf.Clamp(impulse, minMaxAirImpulse.x, minMaxAirImpulse.y);
            var swingTangent = lastSwingDirection.normalized * impulse;
            SetModeFly(swingTangent);
            return;
        }

        var dotDistance = Vector3.Distance(transform.position, CurrentGrip.transform.position);
        if (dotDistance < 2f)
        {
            dotDistance = 2;
        }

        float speedBonus = Mathf.Clamp(GetAngleToGrip(), minMaxAngularSpeed.x, minMaxAngularSpeed.y) * speedBonusPerAngle;
        ropeSpeed += speedBonus * Time.deltaTime;

        var signSpeed = Mathf.Sign(ropeSpeed);
        ropeSpeed = Mathf.Abs(ropeSpeed);
        ropeSpeed = Mathf.MoveTowards(ropeSpeed, stabilization, stabilizationSpeed * Time.deltaTime);
        ropeSpeed *= signSpeed;
        if (Math.Abs(ropeSpeed) >= maxSwingSpeed)
        {
            ropeSpeed = Mathf.Sign(ropeSpeed) * maxSwingSpeed;
        }

        var angularSpeed = ropeSpeed / dotDistance;
        // Rotating about Vector3.left keeps the orbit in the YZ plane; the sign of ropeSpeed
        // chooses the direction.
        transform.RotateAround(CurrentGrip.transform.position, Vector3.left, angularSpeed * Time.deltaTime);

        lastSwingDirection = transform.position - lastPosition;

        // Rope endpoints are converted into the rope transform's local space, from the right hand
        // to the grip.
        rope.SetPosition(0, rope.transform.InverseTransformPoint(sc_CharSkel_current.t_right_hand.position));
        rope.SetPosition(1, rope.transform.InverseTransformPoint(CurrentGrip.transform.position));

        // Turns the body's up axis part of the way toward the grip each frame; the rotation axis
        // flips with the sign of the angle around world right.
        var toGrip = (CurrentGrip.transform.position - transform.position).normalized;
        var angleToGoToGrip = Vector3.Angle(transform.up, toGrip);
        var smoothAngle = Mathf.SmoothDampAngle(0, angleToGoToGrip, ref rotationVelocity, smoothTimeRotation);

        var axis = Vector3.SignedAngle(transform.up, toGrip, Vector3.right) < 0 ? -transform.right : transform.right;

        transform.rotation = Quaternion.AngleAxis(smoothAngle, axis) * transform.rotation;

        float angle = 1 - (GetAngleToGrip() + angleRopeAnimVariation) / (angleRopeAnimVariation * 2);
        sc_CharSkel_current.animator.SetFloat("ropeAngleNormalized", angle);
    }

    /// <summary>
    /// A hit within 2.65 units below lifts the body to exactly 2.65 above the hit and ends the run.
    /// Otherwise it falls on, with Y clamped at -19.5.
    /// </summary>
    private void DoActionAirFinish()
    {
        if (Physics.Raycast(transform.position, Vector3.down, out var hit, 2.65f, groundLayer))
        {
            transform.position = hit.point + Vector3.up * 2.65f;
            SetModeGroundEnd();
            return;
        }

        airVelocity += acceleration * Time.deltaTime;
        transform.position += airVelocity * Time.deltaTime;

        if (transform.position.y < -19.5f)
        {
            transform.position = new Vector3(transform.position.x, -19.5f, transform.position.z);
        }

        var yVelocity = (transform.position - lastPosition).y;
        if (yVelocity <= 0f)
        {
            transform.rotation = Quaternion.AngleAxis(fallRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        }
        else
        {
            transform.rotation = Quaternion.AngleAxis(airRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        }

        sc_CharSkel_current.animator.SetFloat("yVelocity", yVelocity);
    }

    void DoActionGroundEnd()
    {
    }

    void DoActionVoid()
    {
    }

    /// <summary>
    /// Once the boost time is up, this switches to flight along the last displacement, scaled by
    /// airImpulse and the multipliers. The rest of this frame still integrates with the new
    /// velocity. Pitch always uses fallRotationSpeed, and yVelocity is forced to -1.
    /// </summary>
    void DoActionSpeedBoost()
    {
        if (speedBoostStartTime + speedBoostDuration <= Time.time)
        {
            var impulse = deltaPosition.normalized * airImpulse;
            SetModeFly(impulse);
            IsInvincible = false;
            b_isInBoostState = false;
        }

        airVelocity += acceleration * Time.deltaTime;

        transform.position += airVelocity * Time.deltaTime;

        transform.rotation = Quaternion.AngleAxis(fallRotationSpeed * Time.deltaTime, transform.right) * transform.rotation;
        sc_CharSkel_current.animator.SetFloat("yVelocity", -1);
    }

    /// <summary>
    /// With the defaults, randomAngle falls between 30 and 60 and randomDistance between 7.5 and
    /// 12.5.
    /// </summary>
    void UpdateRandomValues()
    {
        randomAngle = UnityEngine.Random.Range(minReleaseAngleLow, minReleaseAngleHigh);
        randomDistance = UnityEngine.Random.Range(minimalDistanceToGrip * 0.75f, minimalDistanceToGrip * 1.25f);
    }

    /// <summary>
    /// Grips are refused early in a flight and while rising. previousGrip updates on every
    /// evaluated call, so sameGrip means the same nearest grip as the last check, across flights
    /// too. Distance gets 2 added: a grip 8 away counts as 10, which must exceed randomDistance and
    /// also be less than the grip's height above ground. Grips ahead, or repeated, must also sit
    /// above the AI.
    /// </summary>
    bool ShouldSwing(Grip nearestGrip)
    {
        if (beenFlying < minFlyingDuration)
        {
            return false;
        }

        if (airVelocity.y > 0f)
        {
            return false;
        }

        bool sameGrip = previousGrip == nearestGrip;

        previousGrip = nearestGrip;

        float distance = Mathf.Abs((nearestGrip.transform.position - transform.position).magnitude) + 2;
        bool gripIsHighEnough = nearestGrip.transform.position.y - transform.position.y > 0f;
        bool gripIsFarEnough = distance > randomDistance;
        bool gripIsHighAboveGround = nearestGrip.transform.position.y - ground.position.y > distance;

        if (nearestGrip.transform.position.z - transform.position.z > 0 || sameGrip)
        {
            return gripIsHighEnough && gripIsFarEnough && gripIsHighAboveGround;
        }

        return gripIsFarEnough && gripIsHighAboveGround;
    }

    /// <summary>
    /// Checks run in order: minimum grip time, then too close to the grip, then angle windows while
    /// under maxGrippedDuration, then after that time any angle past -randomAngle regardless of
    /// speed. With randomAngle 45, a forward release needs -90 &lt; angle &lt; -45 and ropeSpeed
    /// &gt; 500.
    /// </summary>
    bool ShouldFly()
    {
        if (beenGripped < minGrippedDuration)
        {
            return false;
        }

        if (Mathf.Abs((CurrentGrip.transform.position - transform.position).magnitude) + 2 < randomDistance)
        {
            return true;
        }

        if (beenGripped < maxGrippedDuration)
        {
            float angleToGrip = GetAngleToGrip();
            if (angleToGrip < -randomAngle && angleToGrip > -maxReleaseAngle)
            {
                return ropeSpeed > minimalSpeedToRelease;
            }
            //is swinging backwards => try to jump back
            if ((angleToGrip >= -minReleaseAngleBackJumpBack && angleToGrip <= -maxReleaseAngleBackJumpBack)
                || (angleToGrip >= -minReleaseAngleBackJumpFront && angleToGrip <= -maxReleaseAngleBackJumpFront))
            {
                // The back jumps release only while moving fast in the negative direction, below
                // -500 by default.
                return ropeSpeed < minimalSpeedToReleaseBackJump;
            }
            return false;
        }
        return GetAngleToGrip() < -randomAngle;
    }

    /// <summary>
    /// Hands the body to physics: the animator stops, child rigidbodies become dynamic, and the
    /// state stops moving the transform.
    /// </summary>
    public void EnableRagdoll()
    {
        sc_CharSkel_current.animator.enabled = false;
        SetBodyKinematic(false);
        SetModeVoid();
    }

    void SetBodyKinematic(bool isKinematic)
    {
        foreach (var item in GetComponentsInChildren<Rigidbody>())
        {
            item.isKinematic = isKinematic;
        }
    }

    /// <summary>
    /// Leaves only vertical movement free on every child rigidbody.
    /// </summary>
    void FreezeRagdollPosition()
    {
        foreach (var item in GetComponentsInChildren<Rigidbody>())
        {
            item.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        }
    }

    /// <summary>
    /// Spawn Z is the player's Z plus defaultInitialOffsetZ, plus a share of what remains before
    /// the level end. With player at 0, end at 1050, offsets 50 and 10 and share 0.1: 50 +
    /// (1050-60) × 0.1 = 149, at height 30. Past the end the added share clamps to 0.
    /// </summary>
    public void ResetCharacter()
    {
        CancelInvoke("UpdateRandomValues");
        if (readyUpCoroutine != null)
        {
            StopCoroutine(readyUpCoroutine);
        }

        StopCoroutine("GoToTheSide");
        HasFinished = false;

        CanTrigger = true;
        sc_CharSkel_current.animator.enabled = true;
        SetBodyKinematic(true);
        ropeSpeed = baseRopeSpeed;

        transform.rotation = Quaternion.identity;
        transform.position = MainCharacter.Instance.transform.position + Vector3.forward * defaultInitialOffsetZ;
        transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
        transform.position += Vector3.forward * Mathf.Clamp(EndLevel.Instance.transform.position.z - (transform.position.z + defaultFinalOffsetZ), 0f, Mathf.Infinity) * percentageSpawnLocationZ;
        transform.position += Vector3.up * spawnLocationY;

        SetModeWait();
        ResetRope();
        b_isInBoostState = false;
        IsInvincible = false;
        // Prevents the next LateUpdate sweep from spanning the teleport.
        previousFramePosition = transform.position;
    }

    void ResetRope()
    {
        rope.SetPosition(0, Vector3.zero);
        rope.SetPosition(1, Vector3.zero);
    }

    /// <summary>
    /// CanTrigger false disables the obstacle sweep until ResetCharacter sets it back.
    /// </summary>
    public void Die()
    {
        if (readyUpCoroutine != null)
        {
            StopCoroutine(readyUpCoroutine);
        }

        CurrentGrip = null;
        ResetRope();
        CanTrigger = false;

        EnableRagdoll();
    }

    /// <summary>
    /// Filled through UpdateInRangeGrips, which skips duplicates; removing an absent grip does
    /// nothing.
    /// </summary>
    public List<Grip> inRangeGrips = new List<Grip>();
    public void UpdateInRangeGrips(Grip someGrip, bool add)
    {
        if (add)
        {
            if (!inRangeGrips.Contains(someGrip))
            {
                inRangeGrips.Add(someGrip);
            }
        }
        else
        {
            inRangeGrips.Remove(someGrip);
        }
    }

    public bool CanTrigger { get; set; } = true;

    /// <summary>
    /// Polls every 0.3 seconds. With pattern length 100 and maxPatternsToPlayer 1, running starts
    /// once this AI's lead is 100 or less.
    /// </summary>
    IEnumerator ReadyUp()
    {
        while (transform.position.z - MainCharacter.Instance.transform.position.z > maxPatternsToPlayer * PatternManager.Instance.patternLengthZ)
        {
            yield return new WaitForSeconds(0.3f);
        }

        SetModeRun();
    }

    /// <summary>
    /// Uses unscaled time so the move finishes whatever the time scale, then lands exactly on the
    /// target; a duration of 0 snaps at once.
    /// </summary>
    public IEnumerator SnapToPosition(Vector3 targetedPosition, float duration)
    {
        SetModeVoid();
        transform.rotation = Quaternion.identity;
        float timer = 0;
        var origin = transform.position;
        while (timer < duration)
        {
            timer += Time.unscaledDeltaTime;
            transform.position = Vector3.Lerp(origin, targetedPosition, timer / duration);
            yield return null;
        }
        transform.position = targetedPosition;
    }

    /// <summary>
    /// X follows the share of the vertical drop covered: 20 above ground at the start, after
    /// falling 10 the AI is halfway to targetX. The loop ends when the state leaves air finish, and
    /// X then snaps to targetX.
    /// </summary>
    IEnumerator GoToTheSide()
    {
        bool left = UnityEngine.Random.value > 0.5f;
        var originX = transform.position.x;
        var targetX = transform.position.x + (left ? endSideOffset : -endSideOffset);
        var fullYDistance = Ground.Instance.transform.position.y - transform.position.y;
        while (DoAction == DoActionAirFinish)
        {
            var yDistanceToGround = Ground.Instance.transform.position.y - transform.position.y;
            transform.position = new Vector3(Mathf.Lerp(originX, targetX, 1 - (yDistanceToGround / fullYDistance)), transform.position.y, transform.position.z);
            yield return null;
        }
        transform.position = new Vector3(targetX, transform.position.y, transform.position.z);
    }

    public void ToggleCrown(bool state)
    {
        Crown.gameObject.SetActive(state);
    }
    [field: SerializeField]
    public MeshRenderer Crown { get; private set; }

    /// <summary>
    /// Signed angle, around the grip's -right axis, between the grip-to-AI vector and the grip's
    /// down direction; 0 means hanging straight below. It needs CurrentGrip, so it is valid only
    /// while swinging.
    /// </summary>
    float GetAngleToGrip()
    {
        return Vector3.SignedAngle((transform.position - CurrentGrip.transform.position), -CurrentGrip.transform.up, -CurrentGrip.transform.right);
    }

    /// <summary>
    /// Picks the nearest grip ahead (grip Z ≥ AI Z) and the nearest behind. When both exist,
    /// gripBackRatio decides between them by squared distance.
    /// </summary>
    Grip GetCurrentGrip()
    {
        Grip closerGripFront = GetCloserGripFront();
        Grip closerGripBack = GetCloserGripBack();

        if (!closerGripFront && !closerGripBack)
        {
            return null;
        }

        if (!closerGripFront)
        {
            if (!closerGripBack)
            {
                return null;
            }
            return closerGripBack;
        }

        if (!closerGripBack)
        {
            if (!closerGripFront)
            {
                return null;
            }
            return closerGripFront;
        }

        var distBack = (transform.position - closerGripBack.transform.position).sqrMagnitude;
        var distSum = (closerGripFront.transform.position - transform.position).sqrMagnitude + distBack;

        if (distBack / distSum <= gripBackRatio)
        {
            return closerGripBack;
        }
        else
        {
            return closerGripFront;
        }
    }

    /// <summary>
    /// Scans in reverse; any null or destroyed entry makes the whole search return null instead of
    /// being skipped.
    /// </summary>
    private Grip GetCloserGripFront()
    {
        Grip returnValue = null;
        float minDistance = float.MaxValue;
        for (int i = inRangeGrips.Count - 1; i >= 0; i--)
        {
            if (inRangeGrips[i] == null)
            {
                return null;
            }
            float distance = Vector3.Distance(transform.position, inRangeGrips[i].transform.position);
            if (distance < minDistance && transform.position.z <= inRangeGrips[i].transform.position.z)
            {
                returnValue = inRangeGrips[i];
                minDistance = distance;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Same scan as the front search, restricted to grips strictly behind in Z.
    /// </summary>
    private Grip GetCloserGripBack()
    {
        Grip returnValue = null;
        float minDistance = float.MaxValue;
        for (int i = inRangeGrips.Count - 1; i >= 0; i--)
        {
            if (inRangeGrips[i] == null)
            {
                return null;
            }
            float distance = Vector3.Distance(transform.position, inRangeGrips[i].transform.position);
            if (distance < minDistance && transform.position.z > inRangeGrips[i].transform.position.z)
            {
                returnValue = inRangeGrips[i];
                minDistance = distance;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Works in the (z, y) plane: the signed angle from the to-grip vector to the last motion is
    /// compared with a threshold. That threshold is 45 or 75 for grips ahead and -45 or -75 for
    /// grips behind, the smaller one when the AI is above the grip. True negates ropeSpeed in
    /// SetModeSwing.
    /// </summary>
    private bool IsPlayerGoingClockWise(Grip currentGrip)
    {
        var toGrip = currentGrip.transform.position - transform.position;
        var toGrip2D = new Vector2(toGrip.z, toGrip.y);
        var delta2D = new Vector2(deltaPosition.z, deltaPosition.y);
        if (currentGrip.transform.position.z > transform.position.z)
        {
            if (transform.position.y > currentGrip.transform.position.y)
                return Vector2.SignedAngle(toGrip2D, delta2D) >= 45;
            else
                return Vector2.SignedAngle(toGrip2D, delta2D) >= 75;
        }
        else
        {
            if (transform.position.y > currentGrip.transform.position.y)
                return Vector2.SignedAngle(toGrip2D, delta2D) >= -45;
            else
                return Vector2.SignedAngle(toGrip2D, delta2D) >= -75;
        }
    }

    /// <summary>
    /// Sets both the local and the world rotation to identity.
    /// </summary>
    public void ResetRotationAtPistolEnd()
    {
        transform.localRotation = Quaternion.identity;
        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Stops the repeating invoke and ReadyUp, then leaves the registry so the static loops skip
    /// this instance.
    /// </summary>
    void OnDestroy()
    {
        CancelInvoke("UpdateRandomValues");
        if (readyUpCoroutine != null)
        {
            StopCoroutine(readyUpCoroutine);
        }
        members.Remove(this);
    }
}
