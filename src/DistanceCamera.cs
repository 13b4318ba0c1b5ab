/*
 * Runs an orbit camera through a chain of pivots. cameraPosition holds the focus point, cameraYaw
 * and cameraPitch carry the rotations and offsets, and this object sits at -distance on the local
 * z axis plus the shake offset. Each LateUpdate reads mouse drag, pinch and gyro input while input
 * is on, adds planet spin, writes the target angles to the pivots and follows followTransform;
 * FixedUpdate bleeds off glide velocity after a flick. SwitchToCamMode tweens focus, distance,
 * pitch, yaw and offsets with HOTween by property name, and nailFollowtarget hands over the new
 * mode and follow target, with input off in between.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class DistanceCamera : MonoBehaviour
{
    // Public properties
    //

    // Cameramodes
    [Header("Cameramodes")]
    public CameraMode ModeBase;
    public CameraMode ModePlanet;
    public CameraMode ModeWorldmap;
    public CameraMode ModeZoom;
    public CameraMode ModeLayout;
    public CameraMode ModeBuildingDetail;
    public CameraMode ModeConstruct;
    public CameraMode ModeBattle;
    public CameraMode ModeTutorialBattle;
    public CameraMode ModeExploration;

    // Transform targets
    [Header("Pivots")]
    public Transform followTransform;
    /// <summary>
    /// The focus pivot; its position is what FocusPosition reads and writes.
    /// </summary>
    public GameObject cameraPosition;
    public GameObject cameraYaw;
    public GameObject cameraPitch;
    public ParticleSystem WarpParticles;

    private Transform lastFocusTarget;

    // Allow for inspector-adjusting glide friction
    [Header("Glide")]
    [Range(0.01f, 1f)]
    public float GlideFriction = 0.1f;
    public float GlideStrength = 1.0f;
    public float MaxGlideSpeed = 64.0f;
    /// <summary>
    /// Replaced in Awake with Screen.width / 200; on a 1080 px wide screen a release must have
    /// moved more than 5.4 px to start a glide.
    /// </summary>
    private float GlideThreshold = 30f;

    // Mobile GyroControls
    [Header("MobileGyro")]
    private float GyroXoffset;
    private float GyroYoffset;

    // Dynamic zoom variables
    private float distance;
    /// <summary>
    /// -1 means no saved distance; SwitchToCamMode then tweens to the mode's default distance.
    /// </summary>
    private float lastDistance = -1;
    private float distanceToLerp;

    // Yaw
    private Vector3 targetYawEuler;
    private Vector3 targetPosition = new Vector3();

    // Pitch
    private Vector3 targetPitchEuler;

    // Dragging
    private Vector3 lastMousePosition = new Vector3();
    private bool dragMode;
    private float ZoomStartDistance;
    private float ZoomTargetDistance;

    // Planet
    private float planetYawRotation = 1f;

    /// <summary>
    /// Static; true from SwitchToCamMode until nailFollowtarget runs.
    /// </summary>
    public static bool isTransitioning = false;
    // Glide
    private Vector3 glideVelocity = new Vector3();

    // Camera shake offset
    private Vector3 cameraShakeOffset = new Vector3();

    // Modes
    public CameraMode CurrentMode { get { return currentMode; } }
    private CameraMode currentMode;
    private CameraMode nextMode;
    private Transform nextFollowTarget;
    private bool enableInput = true;
    private bool buildMode;

    /// <summary>
    /// Lets SwitchToCamMode run even when the mode is already current; it is reset on each use.
    /// </summary>
    public static bool forceTransition;

    /// <summary>
    /// Goes false when a pinch starts and back to true only once every finger is lifted, so CanMove
    /// blocks dragging after a pinch until then.
    /// </summary>
    private bool releasedAfterZoom = true;
    /// <summary>
    /// Set while the camera or HUD blocks input, so that lastMousePosition keeps resyncing and no
    /// jump is applied when dragging resumes.
    /// </summary>
    private bool comesFromBlocked;

    private Vector2 oldtouch1 = Vector2.zero;
    private Vector2 oldtouch2 = Vector2.zero;
    private const string ButtonName = "Left Click";

    public bool testZoomFov;
    public GameObject debugHitPlane;

    public float PlanetYawRotation
    {
        get { return planetYawRotation; }
        set { planetYawRotation = value; }
    }

    public static DistanceCamera ActiveInstance { get; private set; }

    void Awake()
    {
        currentMode = ModeBase;
        targetYawEuler = cameraYaw.transform.eulerAngles;
        targetPitchEuler = cameraPitch.transform.localEulerAngles;
        Input.gyro.enabled = true;
        GlideThreshold = Screen.width / 200f;
        ActiveInstance = this;
    }

    /// <summary>
    /// Clamped to currentMode's pitch range. During a transition currentMode is ModeZoom, so the
    /// tween toward a mode's PitchDefault is limited by ModeZoom's range.
    /// </summary>
    public float targetPitch
    {
        get { return targetPitchEuler.x; }
        set
        {
            targetPitchEuler.x = Mathf.Min(currentMode.PitchMax, Mathf.Max(currentMode.PitchMin, value));
        }
    }

    public float Yaw
    {
        get { return targetYawEuler.y; }
        set
        {
            // Adds one full turn before the modulo, so -10 becomes 350 and 370 becomes 10; values
            // below -360 stay negative, e.g. -400 gives -40.
            targetYawEuler.y = (value + 360) % 360;
        }
    }

    public float Distance
    {
        get { return distance; }
        // No clamping here; HandleZoom and LerpDistance apply the mode limits themselves.
        set
        {
            distance = value;
        }
    }

    public float HorizontalOffset
    {
        get { return cameraPitch.transform.localPosition.x; }
        set
        {
            // Stored in the pitch pivot's local x, so it shifts the camera sideways relative to
            // the focus.
            Vector3 temp = cameraPitch.transform.localPosition;
            temp.x = value;
            cameraPitch.transform.localPosition = temp;
        }
    }

    public float VerticalOffset
    {
        get { return cameraYaw.transform.localPosition.y; }
        set
        {
            Vector3 temp = cameraYaw.transform.localPosition;
            temp.y = value;
            cameraYaw.transform.localPosition = temp;
        }
    }

    /// <summary>
    /// Only x and y are used, in LateUpdate; z is ignored there because distance sets the local z.
    /// </summary>
    public void SetOffset(Vector3 offset)
    {
        cameraShakeOffset = offset;
    }

    public void EnableInput(bool value = true)
    {
        enableInput = value;
    }

    public bool CanMove()
    {
        // Blocks dragging while two or more fingers are down or a pinch has not yet been released.
        return Input.touchCount <= 1 && releasedAfterZoom;
    }


    // Adds the desired distance onto both Yaw and Pitch euler values, using the screen's width as calculation basis
    public void MoveBy(Vector3 offset)
    {
        if (!enableInput)
        {
            Debug.Log("dc enableinput false");
            return;
        }
        // we stop gliding as soon on initial contact / moving
        glideVelocity = Vector3.zero;

        // Scales the drag to screen width: on a 1000 px wide screen a 100 px drag turns the yaw by
        // 10 degrees, and on a 2000 px screen by 5.
        float factor = 1000f / Screen.width;

        Yaw -= offset.x / 10f * factor;
        targetPitch += offset.y / 10f * factor;
    }

    public void GlideToStop(Vector3 velocityA)
    {
        if (!enableInput)
        {
            Debug.Log("noGlide");
            return;
        }
        // we invert the x and y, x is only useful for pitch and y only useful for yaw, so we invert them to make them directly usable
        Vector3 velocity = new Vector3(velocityA.y, velocityA.x, velocityA.z);

        // Compares squared lengths to avoid a square root; above the cap the direction is kept and
        // the length is set to MaxGlideSpeed.
        if (velocity.sqrMagnitude > MaxGlideSpeed * MaxGlideSpeed)
        {
            velocity = velocity.normalized;
            velocity *= MaxGlideSpeed;
        }

        glideVelocity = velocity;
    }

    /// <summary>
    /// Repeated calls with the same value do nothing. Entering build mode switches to ModeLayout at
    /// once if the pitch already meets its minimum, and otherwise tweens into it. Leaving build
    /// mode sets ModeBase at once, with no tween.
    /// </summary>
    public void SetBuildMode(bool value)
    {
        if (buildMode == value)
        {
            return;
        }
        buildMode = value;
        Debug.LogWarning("Setting buildmode to: " + value);
        if (value)
        {
            if (targetPitch >= ModeLayout.PitchMin)
            {
                Debug.Log("pitch ok, no transition");
                currentMode = ModeLayout;
                return;
            }
            else
            {
                // Setting ModeBase first ensures the SwitchToCamMode call below does not return
                // early because the layout mode is already current.
                currentMode = ModeBase;
                nextMode = ModeLayout;
            }
        }
        else
        {
            currentMode = ModeBase;
            return;
        }
        // Focuses on the home base with no planet spin, no yaw offset, no saved distance and no
        // warp particles.
        SwitchToCamMode(HomeBase.PlayerHomeBase.transform, ModeLayout,0f,0f,false,false);


    }

    public void SwitchToCamMode(Transform focusTarget, CameraMode mode, float planetRotationPerSecond = 0, float yawOffset = 0, bool saveLastDistance = false,bool showWarp = true)
    {

        if (currentMode == mode && !forceTransition)
        {
            return;
        }
        forceTransition = false;
        if (showWarp)
        {
            WarpParticles.Emit(200);
        }
        
        Debug.Log("SwitchToCamMode " + mode);
        isTransitioning = true;
        EnableInput(false);
        dragMode = false;
        glideVelocity = Vector3.zero;
        // Stops any coroutine on this component, including a running LerpDistance, so it cannot
        // fight the tween over distance.
        StopAllCoroutines();
        lastFocusTarget = followTransform;
        // With followTransform cleared, updateDynamicFocus stops overriding FocusPosition, so the
        // tween can move the focus.
        followTransform = null;
        nextFollowTarget = focusTarget;
        currentMode = ModeZoom;
        nextMode = mode;
        planetYawRotation = planetRotationPerSecond;
        // These two values are only used in LateUpdate to pick which target the warp particles
        // face.
        ZoomStartDistance = distance;
        ZoomTargetDistance = mode.DistanceDefault;
        float targDist = mode.DistanceDefault;
        // The distance saved by the previous switch is used before it is overwritten. For example,
        // a switch with saveLastDistance stores 500, and the next switch tweens to 500 instead of
        // the mode default, then clears the stored value unless it saves again.
        if (lastDistance != -1)
        {
            targDist = lastDistance;

        }
        if (saveLastDistance)
        {
            lastDistance = Distance;
        }
        else
        {
            lastDistance = -1;
        }

        // Picks the shorter way round. With the current yaw at 350 and a target of 10, 350 - 10 >
        // 180, so the target becomes 370; the tween covers 20 degrees and the Yaw setter wraps the
        // values back into 0–360.
        float targetYaw = (mode.YawDefault+ yawOffset) % 360;
        if (Yaw- targetYaw>180)
        {
            targetYaw+=360;

        }
        else if (targetYaw - Yaw > 180)
        {
            targetYaw -= 360;
        }

        if(mode.YawDefault==-1)
        {
            targetYaw = Yaw;
        }
        
        // HOTween sets these members by name through reflection, so the strings must match the
        // property names exactly.
        HOTween.To(this, mode.TransitionDuration,
            new TweenParms().Prop("FocusPosition", focusTarget.position)
                            .Prop("Distance", targDist, false)
                            .Prop("targetPitch", mode.PitchDefault)
            .Prop("HorizontalOffset", mode.horizontalOffset)
            .Prop("VerticalOffset", mode.verticalOffset)

                             .Prop("Yaw", targetYaw)
                             .Ease(EaseType.EaseInOutQuint)
                             .OnComplete(nailFollowtarget)
        );
    }

    /// <summary>
    /// Tweened during transitions; outside them updateDynamicFocus overwrites it each frame while
    /// followTransform is set.
    /// </summary>
    public Vector3 FocusPosition
    {
        get { return cameraPosition.transform.position; }
        set { cameraPosition.transform.position = value; }
    }

    /// <summary>
    /// Called when the transition tween completes; it ends the ModeZoom phase and turns input back
    /// on.
    /// </summary>
    public void nailFollowtarget()
    {
        followTransform = nextFollowTarget;
        currentMode = nextMode;
        EnableInput(true);
        isTransitioning = false;
    }

    /// <summary>
    /// Puts the focus on the home base, starts from far away and below, with yaw 225 and pitch 0,
    /// then tweens over 2 s to the mode's distance and vertical offset, pitch 30 and yaw 315.
    /// OnGameStart then turns input on and shows the main menu.
    /// </summary>
    public void IntroAnimation()
    {
        StopAllCoroutines();

        distance = currentMode.DistanceDefault;
        distanceToLerp = 0;
        targetPosition = HomeBase.PlayerHomeBase.transform.position;
        followTransform = HomeBase.PlayerHomeBase.transform;
        glideVelocity = Vector3.zero;

        transform.position = cameraShakeOffset + targetPosition - transform.forward * distance;
        WarpParticles.Emit(200);

        Distance = 2300f;
        VerticalOffset = -2000f;
        Yaw = 315f - 90;

        targetPitch = 0f;

        Soundman.ActiveInstance.PlayZoom();

        HOTween.To(this, 2f,
            new TweenParms().Prop("Distance", currentMode.DistanceDefault, false)
                            .Prop("targetPitch", 30)
                            .Prop("VerticalOffset", currentMode.verticalOffset)
                            .Prop("Yaw", 315)
                            .Ease(EaseType.EaseInOutQuint)
                            .OnComplete(OnGameStart)
        );
        return;
    }

    public void OnGameStart()
    {
        EnableInput();
        GuiMain.ActiveInstance.showMainMenu(true);
    }

    public void DoEnableInput()
    {
        EnableInput();
    }

    /// <summary>
    /// The intro plays once, when the component starts.
    /// </summary>
    private void Start()
    {

        IntroAnimation();

    }

    void LateUpdate()
    {
        // Check mouse state and if something is blocked, terminate.
        if (enableInput)
        {
            HandleInput();
        }

        // Apply planet rotation
        if ((currentMode) != ModeZoom)
        {
            Yaw += planetYawRotation * Time.deltaTime;
        }
        else
        {
            if (ZoomTargetDistance < ZoomStartDistance && nextFollowTarget != null)
            {
                WarpParticles.gameObject.transform.LookAt(nextFollowTarget.transform.position);
            }
            else if (lastFocusTarget != null)
            {
                WarpParticles.gameObject.transform.LookAt(lastFocusTarget.transform.position);
            }
            
        }

        // Update Yaw on Pivot
        cameraYaw.transform.localEulerAngles = targetYawEuler + new Vector3(GyroXoffset, 0f, 0f);

        // Update Pitch on Pivot
        cameraPitch.transform.localEulerAngles = targetPitchEuler + new Vector3(GyroYoffset, 0f, 0f);

        // Update Distance on child (the actual camera)
        transform.localPosition = new Vector3(cameraShakeOffset.x, cameraShakeOffset.y, -distance);

        //update
        updateDynamicFocus();

    }

    private void updateDynamicFocus()
    {
        if (followTransform != null)
        {
            cameraPosition.transform.localPosition = followTransform.transform.position;
        }
    }

    /// <summary>
    /// Glide uses fixed steps. With timeScale at 0 nothing moves or decays. Above 1, both the step
    /// and the friction are scaled by 1/timeScale; at timeScale 2 each step uses half of dt and
    /// keeps 0.95 of the velocity when GlideFriction is 0.1. Pitch moves at 0.3 of the yaw rate,
    /// and the glide stops once the speed falls to 0.1. From 64 at friction 0.1 that takes about 62
    /// steps.
    /// </summary>
    void FixedUpdate()
    {
        // Apply glide while there is remaining velocity
        if (glideVelocity.sqrMagnitude > 0f)
        {
            // dt will be modulated if timescale is greater than 1, because we don't want to increase speed of gliding, just more steps
            float dt = Time.fixedDeltaTime;
            float timeScale = Time.timeScale;

            if (timeScale <= 0f)
            {
                timeScale = 0f;
                dt = 0f;
            }
            else if (timeScale > 1f)
            {
                timeScale = 1f / timeScale;
                dt *= timeScale;
            }

            Yaw -= (glideVelocity * (GlideStrength * dt)).y;
            targetPitch += (glideVelocity * 0.3f * (GlideStrength * dt)).x;
            glideVelocity *= (1f - (GlideFriction * timeScale));

            if (glideVelocity.sqrMagnitude <= 0.01f)
            {
                glideVelocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// While the camera or HUD is blocked, it ends any drag and only tracks the mouse, leaving zoom
    /// and gyro unchanged for that frame.
    /// </summary>
    void HandleInput()
    {
        if (CameraBlocker.cameraIsBlocked || Picker.DownOnHud)
        {
            comesFromBlocked = true;
            lastMousePosition = Input.mousePosition;
            dragMode = false;
            return;
        }

        if (comesFromBlocked)
        {
            lastMousePosition = Input.mousePosition;
        }

        // Unclicked?
        if (Input.GetButtonUp(ButtonName))
        {
            dragMode = false;
        }

        // Clicked?
        if (Input.GetButtonDown(ButtonName))
        {
            dragMode = true;
            lastMousePosition = Input.mousePosition;
            comesFromBlocked = false;
        }

        Vector3 hitPosition;
        // A drag needs the button held, CanMove, a hit from Picker for the pointer, and no block;
        // the hit position itself is not used.
        bool activateDrag = dragMode && CanMove() && Picker.CalculateHitPosition(Input.mousePosition, cameraPosition.transform.position, out hitPosition) && !CameraBlocker.cameraIsBlocked;
        HandleZoom();

        // affect-camera section

        // unclick after dragging down
        if (Input.GetButtonUp(ButtonName))
        {
            Picker.CalculateHitPosition(lastMousePosition, cameraPosition.transform.position, out hitPosition);
            // to activate glide we need to have moved a threshold
            if (Vector3.Distance(lastMousePosition, Input.mousePosition) > GlideThreshold)
            {
                // Velocity is the last frame's pixel movement divided by real frame time, times
                // 100. For example, 20 px at 1/60 s gives 120000 before GlideToStop caps it at
                // MaxGlideSpeed.
                GlideToStop((lastMousePosition - Input.mousePosition) / (Time.smoothDeltaTime / Time.timeScale) * 100f);
            }
        }
        // Do we ask for a drag? -> move..
        else if (activateDrag)
        {
            Picker.CalculateHitPosition(lastMousePosition, cameraPosition.transform.position, out hitPosition);
            // The delta is applied as the previous position minus the current one, then the
            // reference moves up to the current position so each frame counts only new movement.
            MoveBy(lastMousePosition - Input.mousePosition);
            lastMousePosition = Input.mousePosition;
        }


        // Mobile gyro offset
        float GyroX = Input.gyro.rotationRate.x;
        float GyroY = Input.gyro.rotationRate.y;
        // Adds a tenth of the gyro rotation rate each frame and holds the result within ±10
        // degrees.
        GyroXoffset = Mathf.Max(-10f, Mathf.Min(10f, GyroXoffset + (GyroX * 0.1f)));
        GyroYoffset = Mathf.Max(-10f, Mathf.Min(10f, GyroYoffset + (GyroY * 0.1f)));
    }

    /// <summary>
    /// Positions are normalised to the screen size, and the first moving frame of a pinch seeds the
    /// old positions so it adds no zoom. If the finger spread grows from 0.3 to 0.4 with
    /// ZoomStrength 500, distance drops by 50, then it is clamped to the mode's range.
    /// </summary>
    void HandleZoom()
    {
        //pinch to zoom
        if (Input.touchCount == 2)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                if (Input.GetTouch(1).phase == TouchPhase.Moved)
                {
                    if (releasedAfterZoom)
                    {
                        releasedAfterZoom = false;
                        oldtouch1 = Input.GetTouch(0).position;
                        oldtouch2 = Input.GetTouch(1).position;
                        oldtouch1.x /= Screen.width;
                        oldtouch1.y /= Screen.height;
                        oldtouch2.x /= Screen.width;
                        oldtouch2.y /= Screen.height;
                    }


                    glideVelocity = Vector3.zero;
                    Vector2 touch1 = Input.GetTouch(0).position;
                    Vector2 touch2 = Input.GetTouch(1).position;
                    touch1.x /= Screen.width;
                    touch1.y /= Screen.height;
                    touch2.x /= Screen.width;
                    touch2.y /= Screen.height;
                    Vector2 delta1 = touch1 - touch2;
                    Vector2 delta2 = oldtouch1 - oldtouch2;
                    oldtouch1 = touch1;
                    oldtouch2 = touch2;

                    float magDelta = delta1.magnitude - delta2.magnitude;
                    Debug.Log("pinch delta = " + magDelta);
                    distance -= magDelta * currentMode.ZoomStrength*1f;
                    if (distance < currentMode.DistanceMin)
                    {
                        distance = currentMode.DistanceMin;
                    }
                    if (distance > currentMode.DistanceMax)
                    {
                        distance = currentMode.DistanceMax;
                    }
                }

            }
        }
        //force lift up fingers
        if (Input.touchCount == 0)
        {
            if (!releasedAfterZoom)
            {
                releasedAfterZoom = true;
            }
        }
    }

    // Coroutine that lerps between a start and stop distance
    IEnumerator LerpDistance(float startDistance, float stopDistance)
    {
        startDistance = Mathf.Clamp(startDistance, currentMode.DistanceMin, currentMode.DistanceMax);
        stopDistance = Mathf.Clamp(stopDistance, currentMode.DistanceMin, currentMode.DistanceMax);

        float blendFactor = 1f / currentMode.ZoomDuration;
        float blendTime = 0.0f;
        while (blendTime < currentMode.ZoomDuration)
        {
            float lerpedDistance = Mathf.Lerp(startDistance, stopDistance, (blendTime * blendFactor));
            distanceToLerp -= (lerpedDistance - distance);
            distance = lerpedDistance;

            yield return null;
            blendTime += Time.unscaledDeltaTime;
        }

        distanceToLerp = 0f;
        distance = stopDistance;
    }
}
