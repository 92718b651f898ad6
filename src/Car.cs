/*
 * Drives a rigidbody car with arcade-style physics layered over per-wheel WheelSim components.
 * Start builds one collider object per wheel with derived suspension, friction curves and radius,
 * then sets the centre of mass, inertia, engine, gearbox and drift thresholds. Update does
 * per-frame work: input polling, wheel visuals, the boost bar, timed slippery and glued modifiers,
 * and brake lights. FixedUpdate samples velocity once into relativeVelocity and groundSpeed, ticks
 * engine and gearbox, then applies drag, friction curves, drift detection, drift steering,
 * torques, boost and explosion forces in that order. Collision callbacks add repulsion, crash yaw
 * and landing impulses, sharing the drifting flag and timers with those stages.
 */
using UnityEngine;
using System;

#pragma warning disable 0660

[System.Serializable]
public partial class Car : DebugRenderObj
{
    #region Class Constants

    /// <summary>
    /// Used well beyond sideways repulsion: it scales car-to-car push force, sizes the debug
    /// friction ellipses, is the minimum squared speed (0.01, so 0.1 m/s) before velAngle is
    /// computed, and scales impact strength in CalculateTimeToDriftAfterCrash.
    /// </summary>
    public const float SidewaysRepelForceConstant = 0.01f;
    public const float ForwardRepelForceConstant = 0.001f;
    public const float HumanPlayerRepelForceFactor = 2.0f;
    /// <summary>
    /// HandleLanding ignores a landing that comes sooner than this many seconds after the previous
    /// landing impulse; timeSinceLastLandingBoost grows by fixedDeltaTime every physics step.
    /// </summary>
    public const float MinTimeBetweenLandingsToApplyBoost = 1f;
    /// <summary>
    /// Multiplied by Time.deltaTime and capped at 1 to form the blend fraction for yaw rate on
    /// slippery ground; at a 0.02 s step the fraction is 0.3, so the yaw rate moves 30% of the way
    /// to its target each step.
    /// </summary>
    public const float SlipperyAnglePropConst = 15f;

    #endregion

    /// <summary>
    /// SetupWheel reads this to set each Wheel.driveWheel: front wheels drive for FwdWheelsDrive or
    /// AllWheelsDrive, rear wheels for RearWheelsDrive or AllWheelsDrive, and Count matches neither
    /// branch.
    /// </summary>
    public enum DriveWheelsType
    {
        FwdWheelsDrive,
        RearWheelsDrive,
        AllWheelsDrive,
        Count
    };

    /// <summary>
    /// Its localPosition is assigned directly as the rigidbody-local centre of mass, and its world
    /// y is the height at which wall pushes are applied, so its parent is expected to be the car
    /// root.
    /// </summary>
    public Transform centerOfMass;
    /// <summary>
    /// Element order matters: SetupWheelColliders fills wheels[0..3] as front-left, front-right,
    /// rear-left, rear-right from these two arrays, and the debug layouts place wheels by that
    /// index.
    /// </summary>
    public Transform[] frontWheels = new Transform[2]; // front left (0), front right (1)
    public Transform[] rearWheels = new Transform[2]; // rear left (0), rear right (1)
    public BoostEffectsController boostFX;
    public GameObject smokeFXPrefab;
    public Transform bodyMesh;
    public DriveWheelsType tractionType;
    /// <summary>
    /// UpdateCenterOfMass compares the absolute roll angle, mapped to -180..180, against this value
    /// and swaps to the rigidbody's own computed centre of mass once it is exceeded.
    /// </summary>
    public float rollingAngleToUseRealCenterOfMassDegs = 45.0f;
    
    [System.NonSerialized]
    internal PlayerSetupInfo playerInfo;
    public Engine engine;
    [System.NonSerialized]
    internal RaceManager raceManager;
    [System.NonSerialized]
    internal LogicPlayer logicPlayer;

    #region Parameters

    /// <summary>
    /// Pushed to the rigidbody in SetupCenterOfMass and UpdateAfterUpgrades, and also read directly
    /// by drag, drift, collision and landing force formulas and by the suspension and wheel-mass
    /// setup in SetupWheel.
    /// </summary>
    public float mass = 1000.0f;
    /// <summary>
    /// Share of mass spread over the wheels; each wheel gets a quarter, so 0.2 of 1000 kg gives
    /// 0.25 * 0.2 * 1000 = 50 kg per wheel.
    /// </summary>
    public float wheelsMassProportion = 0.2f;

    /// <summary>
    /// When no wheel is grounded, UpdateDrag overwrites the vertical drag component with
    /// -extraGravityWhenInAir * mass; with 25 and 1000 kg that is a constant -25000 N added every
    /// physics step.
    /// </summary>
    public float extraGravityWhenInAir = 25.0f;
    /// <summary>
    /// Multiplies the whole per-axis drag factor while airborne, so with 0.1 the car meets a tenth
    /// of its ground drag in the air.
    /// </summary>
    public float dragMultiplierWhenInAir = 0.1f;
    /// <summary>
    /// Replaces whatever inertia tensor the rigidbody computed from its colliders;
    /// SetupCenterOfMass logs the old and new values.
    /// </summary>
    public Vector3 intertiaTensor = new Vector3(900, 1000, 275);

    /// <summary>
    /// Becomes each wheel's suspension upperPos.
    /// </summary>
    public float suspensionMinPos = -0.1f;

    /// <summary>
    /// Becomes each wheel's suspension lowerPos and, when positive, is also the travel used to
    /// derive spring stiffness in SetupWheel.
    /// </summary>
    public float suspensionMaxPos = +0.1f;

    public float suspensionDamper = 5000;
    public float suspensionWeightDistributionFront = 0.35f; // amount of weight on the front wheels, 0.5 equals equal weight on front/rear

    /// <summary>
    /// Set up in Start with a reference to this car; ApplyThrottle reads currentGear, treating a
    /// negative gear as reverse when choosing the brake input.
    /// </summary>
    public Gearbox gearbox = new Gearbox();
    public bool isABSEnabled = true; // anti-lock braking system active or not
    /// <summary>
    /// Multiplied by the brake input (or throttle in reverse) and given to every wheel each physics
    /// step.
    /// </summary>
    public float brakeTorque = 6000;
    public float handBrakeTorque = 5500;

    /// <summary>
    /// Source of all tyre friction numbers: the forward curve is built from it once in
    /// SetupWheelFrictionCurve, while sideways and handbrake curve values are recomputed from it
    /// every physics step in UpdateWheelsFriction.
    /// </summary>
    public TyreConfig tyreConfig = new TyreConfig();


    /// <summary>
    /// GetMaxWheelsTurningAngle blends from maximumTurn at speedForMaximumTurnKmh down to
    /// minimumTurn at speedForMinimumTurnKmh, clamped outside that range.
    /// </summary>
    public float minimumTurn = 3.0f;   // at high speed
    public float maximumTurn = 10.0f;  // at low speed
    public float visualWheelsTurn = 15f;
    public float speedForMaximumTurnKmh = 30;
    public float speedForMinimumTurnKmh = 200;
    public float steeringChangeSpeed = 20;

    public float maxAngularVelocityToStopRotating = Mathf.PI;

    /// <summary>
    /// Per local axis (x lateral, y vertical, z forward) factor applied to the negated signed
    /// square of local velocity in UpdateDrag; glued wheels substitute gluedDrag for it.
    /// </summary>
    public Vector3 dragMultiplier = new Vector3(0.2f, 0.5f, 0.01f);
    /// <summary>
    /// UpdateAngularDrag multiplies local angular velocity by these each physics step; x and z
    /// apply always, y only when not drifting and steering is under 0.1.
    /// </summary>
    public Vector3 angularDragFactor = new Vector3(0.75f, 1.0f, 0.75f);
    /// <summary>
    /// Right after a car-to-car hit, roll and pitch damping is multiplied by this factor, fading
    /// back to 1 over carToCarCollisionAngularDragTimer seconds.
    /// </summary>
    public float carToCarCollisionAngularDragFactor = 0.2f;
    public float carToCarCollisionAngularDragTimer = 0.5f;

    /// <summary>
    /// While drifting, the lateral drag multiplier blends from driftingMinDragLageralFactor at no
    /// drifting effect to handbrakeDragLateralFactor at full effect.
    /// </summary>
    public float handbrakeDragLateralFactor = 0.1f;
    public float driftingMinDragLageralFactor = 0.25f;

    /// <summary>
    /// ApplySteering sets rigidbody.angularDrag to driftingAngularDrag while drift steering acts;
    /// UpdateDriftingSystem restores normalAngularDrag on the step a drift ends.
    /// </summary>
    public float normalAngularDrag = 1;
    public float driftingAngularDrag = 0.05f;



    /// <summary>
    /// Scales the corrective angular velocity UpdateAngularDrag adds when the car is tilted with
    /// fewer than three wheels grounded; x acts on pitch, z on roll, and y is not used.
    /// </summary>
    public Vector3 dampRotationFactor = new Vector3(0.1f, 0.0f, 0.5f);

    // time factor on tyreParams when drifting by choice or by crash
    public float tyreParamsDriftingFactor = 0.01f;

    // drifting: the rest
    public float minAngleToConsiderDriftingDegs = 30.0f;

    public float minSpeedToConsiderDriftingKmh = 60.0f;

    public float angleForMaxDriftingEffectDegs = 60.0f;

    /// <summary>
    /// Multiplies the squared excess slide angle in ApplySteering; the result is then scaled by
    /// mass and fixedDeltaTime to give newtons.
    /// </summary>
    public float driftingLateralForceFactor = 1.0E4f;

    public float driftingForwardForceRatio = 0.75f;

    /// <summary>
    /// Yaw rate in rad/s that ApplySteering imposes at full steering while drifting with a front
    /// wheel grounded; half steering gives 0.75 rad/s.
    /// </summary>
    public float steerAngularVelWhenDrifting = 1.5f;

    public float maxTimeDriftingAfterCrash = 0.5f;

    public float maxAngularVelForCrash = 2 * Mathf.PI;

    /// <summary>
    /// When a drift ends, outOfDriftTimer starts at this value and UpdateWheelsFriction blends grip
    /// from the drifting level back to normal as it counts down.
    /// </summary>
    public float outOfDriftDuration = 0.25f;

    // jumping
    public float minTimeInAirToConsiderJump = 0.1f;

    // boost: the rest
    public float boostExtraForce = 10000;

    // earning boost
    public float boostDuration = 2.0f; // how many seconds it lasts

    /// <summary>
    /// At 0.2 per second a continuous drift fills an empty bar in 5 seconds; jumping at 0.75 per
    /// second fills it in about 1.33 s of qualifying air time.
    /// </summary>
    public float boostEarntPerSecDrifting = 0.2f;

    public float boostEarntPerSecJumping = 0.75f;

    #endregion

    public GameObject brakeLights;

    // private data 
    [System.NonSerialized]
    private LODObject[] LODObjs;
    /// <summary>
    /// Filled in SetupBodyMeshes with every MeshRenderer under bodyMesh, including inactive ones;
    /// stays null when no body transform is found.
    /// </summary>
    [System.NonSerialized]
    internal MeshRenderer[] bodyMeshes;

    /// <summary>
    /// Defaults only; SetupWheel overwrites these with half the height of each wheel renderer's
    /// bounds.
    /// </summary>
    [System.NonSerialized]
    internal float frontWheelRadius = 0.4f;
    [System.NonSerialized]
    internal float rearWheelRadius = 0.4f;
    [System.NonSerialized]
    internal Wheel[] wheels = new Wheel[4];

    /// <summary>
    /// One descriptor per role shared by all wheels: forward for every wheel, steerSideways for
    /// front wheels, sideways for rear wheels, and handbrake substituted when handbraking or
    /// drift-braking. UpdateWheelsFriction rewrites their values and reassigns them each step.
    /// </summary>
    [System.NonSerialized]
    internal WheelSlipFrictionCurveDesc forwardWheelFrictionCurve;
    [System.NonSerialized]
    internal WheelSlipFrictionCurveDesc sidewaysWheelFrictionCurve;
    [System.NonSerialized]
    internal WheelSlipFrictionCurveDesc steerSidewaysWheelFrictionCurve;
    [System.NonSerialized]
    internal WheelSlipFrictionCurveDesc handbrakeWheelFrictionCurve;

    /// <summary>
    /// m/s versions of the km/h turn-speed parameters, computed in SetupWheel.
    /// </summary>
    [System.NonSerialized]
    internal float speedForMaximumTurn;
    [System.NonSerialized]
    internal float speedForMinimumTurn;
    
    /// <summary>
    /// realCenterOfMass holds the rigidbody's own computed centre; normalCenterOfMass holds the
    /// override from the centerOfMass transform, falling back to the real one when none is set.
    /// </summary>
    Vector3 realCenterOfMass = new Vector3(0, 0.1f, 0);
    Vector3 normalCenterOfMass = new Vector3(0, 0.1f, 0);
    /// <summary>
    /// Midpoints of each axle in car-local space; only the front z is read, to ignore car-to-car
    /// hits on this car's nose.
    /// </summary>
    Vector3 frontWheelsAxisPos;
    Vector3 rearWheelsAxisPos;
    /// <summary>
    /// Recomputed from box colliders in SetupCenterOfMass; stays zero when the car has no
    /// BoxCollider children.
    /// </summary>
    internal Vector3 carSize = new Vector3(2f, 1.4f, 4f);

    /// <summary>
    /// Lets other code replace extraGravityWhenInAir with newExtraGravityInAir while the override
    /// flag is set.
    /// </summary>
    [NonSerialized]
    internal bool overrideExtraGravityInAir = false;
    [NonSerialized]
    internal float newExtraGravityInAir = 0.0f;

    Vector3 explosionForce = new Vector3(0, 0, 0);
    Vector3 explosionAngularVel = new Vector3(0, 0, 0);
    float timeToStartReducingExplosionForce = 0.25f;
    /// <summary>
    /// Set to carToCarCollisionAngularDragTimer on each car hit and reduced by fixedDeltaTime in
    /// UpdateAngularDrag; it goes negative, which the max with zero in UpdateAngularDrag treats as
    /// no collision effect.
    /// </summary>
    float carToCarCollisionTimer = 0;
    float explosionTimer;
    bool applyExplosionForces = false;
    /// <summary>
    /// Velocity in car-local space, sampled once per FixedUpdate before any stage runs; z positive
    /// means moving forward.
    /// </summary>
    [System.NonSerialized]
    internal Vector3 relativeVelocity = Vector3.zero;
    [System.NonSerialized]
    internal Vector3 angularVelocity = Vector3.zero;
    /// <summary>
    /// Null until SetupInputs runs, in which case every input accessor returns neutral values.
    /// </summary>
    [System.NonSerialized]
    internal BaseInputController inputController;
    /// <summary>
    /// Horizontal world speed in m/s, ignoring vertical motion, so falling does not count toward
    /// drift or acceleration thresholds.
    /// </summary>
    [System.NonSerialized]
    internal float groundSpeed;

    /// <summary>
    /// Dereferences playerInfo, which only SetupInputs assigns, so SetupInputs must run before
    /// UpdateWheelsFriction or any other reader of this property.
    /// </summary>
    public InputType InputType
    {
        get { return playerInfo.InputType; }
    }

    /// <summary>
    /// Each input accessor returns 0 or false while no controller exists, so physics stages can
    /// read them unconditionally.
    /// </summary>
    internal float Throttle { get { return inputController != null ? inputController.Throttle : 0f; } }

    internal float Brake { get { return inputController != null ? inputController.Brake : 0f; } }

    internal float Steer  { get { return inputController != null ? inputController.Steering : 0f; } }

    internal bool Handbrake { get { return inputController != null ? inputController.HandBrake : false; } }

    internal bool TriggerBoost { get { return inputController != null ? inputController.TriggerBoost : false; } }

    internal bool TriggerPowerUp { get { return inputController != null ? inputController.TriggerPowerUp : false; } }

    /// <summary>
    /// Read from the global user options each time; it decides whether drift braking needs the
    /// handbrake held and whether the handbrake button brakes at all.
    /// </summary>
    public bool UseHoldToDriftMechanic
    {
        get { return GameSetupInfo.Instance.User.Options.UseHoldToDriftMechanic; }
    }

    /// <summary>
    /// Recomputed each physics step by UpdateDriftingSystem, but UpdateDrag and
    /// UpdateWheelsFriction run before it and so see the value from the previous step;
    /// AffectedByExplosion can force it on until that next recomputation.
    /// </summary>
    [System.NonSerialized]
    internal bool drifting = false; // a drift is a lateral slipping that we want
    /// <summary>
    /// Signed slide angle in radians from Atan2(local x, local z): 0 when moving straight ahead,
    /// positive when the velocity points to the car's right.
    /// </summary>
    [System.NonSerialized]
    internal float velAngle;
    [System.NonSerialized]
    internal float minAngleToConsiderDrifting;
    [System.NonSerialized]
    internal float minSpeedToConsiderDrifting;
    [System.NonSerialized]
    internal float angleForMaxDriftingEffect;
    /// <summary>
    /// While above zero it keeps drifting true, and ApplySteering does not overwrite yaw from
    /// steering input.
    /// </summary>
    [System.NonSerialized]
    internal float crashDriftTimer = 0;
    /// <summary>
    /// Set by an AI car hit; cleared whenever a drift is driven by speed and angle, by slippery
    /// wheels, or by not drifting at all, so it survives only while the crash timer alone sustains
    /// the drift.
    /// </summary>
    [System.NonSerialized]
    internal bool driftInitiatedByCrash = false;
    [System.NonSerialized]
    internal float crashAngularVel;
    /// <summary>
    /// Counts down from outOfDriftDuration after a drift ends; UpdateWheelsFriction uses it to
    /// restore tyre grip gradually.
    /// </summary>
    [System.NonSerialized]
    internal float outOfDriftTimer = 0f;
    /// <summary>
    /// Set per rendered frame in UpdateBoost: true only when none of the wheels is grounded.
    /// </summary>
    [System.NonSerialized]
    internal bool jumping = false; // it is jumping when none of the wheels are grounded
    [System.NonSerialized]
    internal float timeJumping = 0; 
    [System.NonSerialized]
    private float timeSinceLastLandingBoost = 0f;
    /// <summary>
    /// Kept in 0..1. Earnings go through the BoostBar property so BoostBarFull can fire, while the
    /// drain in UpdateBoost writes the field directly.
    /// </summary>
    [System.NonSerialized]
    private float boostBar = 0f; // 0-empty. 1-full
    [System.NonSerialized]
    internal bool boosting = false;
    [System.NonSerialized]
    internal float boostTimer = 0; // time since we started boosting, goes from 0 to boostDuration
    [System.NonSerialized]
    internal SkidmarkManager skidmarkManager;
    /// <summary>
    /// Set by SetSlipperyWheels and cleared by UpdateModifiers when slipperyTimer runs out; while
    /// set it scales friction and drift force by slipperyCoef and keeps drifting true.
    /// </summary>
    [System.NonSerialized]
    internal bool slipperyWheels = false;
    [System.NonSerialized]
    internal float slipperyTimer = 0;
    /// <summary>
    /// Set by SetGluedWheels and cleared by UpdateModifiers when gluedTimer runs out; while set
    /// UpdateDrag uses gluedDrag instead of dragMultiplier.
    /// </summary>
    [System.NonSerialized]
    internal bool glued = false; // wheels can't slip forward or sideways (even ignoring friction curves), but can lose overall grip
    [System.NonSerialized]
    internal float gluedTimer = 0;
    [NonSerialized]
    internal float steerWheelsValue;
    /// <summary>
    /// Last applied drag and drift forces, kept so the debug views can draw them.
    /// </summary>
    [System.NonSerialized]
    internal Vector3 dragForce;
    [System.NonSerialized]
    internal Vector3 driftLateralForce;
    
    /// <summary>
    /// Overwritten by SetSlipperyWheels; multiplies all sideways and handbrake friction values and
    /// the drift lateral force while slipperyWheels is set.
    /// </summary>
    [System.NonSerialized]
    internal float slipperyCoef = 0.5f;
    /// <summary>
    /// Per-axis drag used while glued, rebuilt by SetGluedWheels from its coefficient and floor.
    /// </summary>
    internal Vector3 gluedDrag = new Vector3(1, 2.5f, 0.5f);
    Vector3 lastColToEnvPos;
    Vector3 lastColToEnvForce;
    Vector3 lastColToCarPos;
    Vector3 lastColToCarForce;
    
    #region Accel times Debug Info
    /// <summary>
    /// Indexes accelTimes and reachedVels; Count sizes the arrays.
    /// </summary>
    private enum AccelTimesToTrack
    {
        Accel0To100,
        Accel0To150,
        Accel0To200,

        Count
    };

    internal float[] accelTimes = new float[(int)AccelTimesToTrack.Count];

    internal bool[] reachedVels = new bool[(int)AccelTimesToTrack.Count];
    #endregion

    //debug
    internal bool RenderVelocityAndForces;
    internal bool RenderTelemetry;
    internal bool InfiniteBoost;

    /// <summary>
    /// Invoked on collision enter only, before the car's own handling.
    /// </summary>
    public CollisionEventDelegate CollisionEnter;
    
    public BoostCarDelegate BoostBarFull;
    public BoostCarDelegate BoostTriggered;
    public BoostCarDelegate BoostFinished;

    #region Car Eventsw

    /// <summary>
    /// Gathers scene references, then builds wheels before the engine, drifting thresholds, centre
    /// of mass and gearbox; the friction curves must exist before SetupWheel assigns them, which
    /// SetupWheelColliders ensures internally.
    /// </summary>
    void Start()
    {
        raceManager = FindObjectOfType(typeof(RaceManager)) as RaceManager;

        logicPlayer = this.GetComponent<LogicPlayer>();

        SetupBodyMeshes();
        SetupFXSystems();                       

        SetupWheelColliders();
        SetupEngine();
        SetupDrifting();
        SetupCenterOfMass();
        gearbox.SetupGearbox(this);
        SetupSkidmarks();

        SetupFakeCarShadow();
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// Per-frame stages using Time.deltaTime; boost forces themselves are applied in FixedUpdate,
    /// which only reads the boosting flag set here.
    /// </summary>
    void Update()
    {
        UpdateCenterOfMass();                       
        UpdateInputs();
        UpdateWheelVisuals();
        UpdateBoost();
        UpdateModifiers();
        UpdateLights();
    }

    /// <summary>
    /// Velocity and angular velocity are read once here and shared by all later stages, so forces
    /// added by earlier stages in this step are not reflected in the values later stages use.
    /// </summary>
    void FixedUpdate()
    {
        float dt = UnityEngine.Time.fixedDeltaTime;

        timeSinceLastLandingBoost += dt;

        Vector3 vel = rigidbody.velocity;
        relativeVelocity = transform.InverseTransformDirection(vel);
        groundSpeed = Mathf.Sqrt(vel.x * vel.x + vel.z * vel.z);
        angularVelocity = rigidbody.angularVelocity;

        engine.Update(dt);
        gearbox.Update(dt);

        // Order matters: ApplySteering runs after UpdateDriftingSystem and sees the current
        // drifting flag, while drag and friction run before it and see the previous step's.
        UpdateDrag(relativeVelocity);
        UpdateWheelsFriction(relativeVelocity);
        UpdateDriftingSystem(relativeVelocity);
        ApplySteering(relativeVelocity);
        ApplyThrottle(relativeVelocity);

        ApplyBoostForces();
        ApplyExplosionForces();
    }

    /// <summary>
    /// Undoes the registration done in SetupInputs.
    /// </summary>
    void OnDestroy()
    {
        if (inputController != null)
            inputController.RegisterCallbacks(false);

        inputController = null;
    }

    /// <summary>
    /// Other-car contacts require a Car on the other rigidbody and environment contacts require no
    /// rigidbody at all, so a contact with any other rigidbody gets only the event and the angular
    /// damping.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (CollisionEnter != null)
            CollisionEnter(collision);
            
        if (IsCarToCarCollision(collision))
        {
            HandleCarToCarCollision(collision);
        }
        else if (IsCarToEnvCollision(collision))
        {
            HandleCarToEnvCollision(collision);
        }

        // Runs an extra angular damping pass at the moment of impact, which also subtracts
        // fixedDeltaTime from carToCarCollisionTimer once more.
        UpdateAngularDrag();
    }

    /// <summary>
    /// Repeats the handling every physics step while touching, so repulsion forces keep being added
    /// and carToCarCollisionTimer is refreshed for as long as contact lasts.
    /// </summary>
    void OnCollisionStay(Collision collision)
    {
        if (IsCarToCarCollision(collision))
        {
            HandleCarToCarCollision(collision);
        }
        else if (IsCarToEnvCollision(collision))
        {
            HandleCarToEnvCollision(collision);
        }
    }

    #endregion

    #region DebugRender

    /// <summary>
    /// Draws only what the flags enable, but TrackAccelTimes runs on every call regardless of them.
    /// </summary>
    public override void DebugRender()
    {
        if (RenderVelocityAndForces) 
        {
            DebugRenderVelocity();
            DebugRenderSteering();
            DebugRenderPhysicsForces();
        }

        if (RenderTelemetry)
        {
            engine.DebugRender();

            DebugRenderWheelsFriction(0.1f, 0.3f, 0.175f, 0.1f);

            gearbox.DebugRender(new Vector2(0.4f, 0.3f));

            DebugRenderInputs(new Vector2(0.4f, 0.95f));

            DebugRenderAccelTimes(new Vector2(0.7f, 0.3f));

            DebugRenderWheelsInfo(new Vector2(0.1f, 0.75f));
        }

        TrackAccelTimes();
    }

    void DebugRenderVelocity()
    {
        Vector3 carCenter = rigidbody.worldCenterOfMass + new Vector3(0f, 0f, 0f);

        // velocity
        DrawHelper.DrawArrow(carCenter, carCenter + rigidbody.velocity, Color.green);
        // Drag and drift forces are divided by mass so the arrows show accelerations.
        Vector3 accel = dragForce * (1.0f / mass);
        DrawHelper.DrawArrow(carCenter, carCenter + accel, Color.red);
        Vector3 driftAccel = driftLateralForce * (1.0f / mass);
        DrawHelper.DrawArrow(carCenter, carCenter + driftAccel, Color.yellow);

        DrawHelper.DrawTextLine("Relative Speed = " + relativeVelocity);

        string angularVelString = "Angular Speed = " + string.Format("({0:0.000}, {1:0.000}, {2:0.000})", angularVelocity.x, angularVelocity.y, angularVelocity.z);
        DrawHelper.DrawTextLine(angularVelString);
    }

    void DebugRenderSteering()
    {
        if (Steer != 0f)
        {
            DrawHelper.DrawLine(transform.position, transform.position + Steer * transform.forward, Color.blue);
        }
    }

    void DebugRenderPhysicsForces()
    {
        // the collision forces
        Vector3 accCol = (1.0f / mass) * lastColToEnvForce;
        DrawHelper.DrawArrow(lastColToEnvPos, lastColToEnvPos + accCol, new Color(0, 0.2f, 0.5f, 1.0f));

        Vector3 carToCarCol = (1.0f / mass) * lastColToCarForce;
        DrawHelper.DrawArrow(lastColToCarPos, lastColToCarPos + carToCarCol, new Color(0.5f, 0.2f, 0.5f, 1.0f));

        // wheel forces
        foreach (Wheel wheel in wheels)
        {
            wheel.collider.RenderWheelForces();
        }
    }
    /// <summary>
    /// Each timer accumulates the frame delta until groundSpeed first reaches its threshold; the
    /// frame that crosses it still adds its delta. Timers only run while the player is Playing and
    /// stay frozen until ResetStats.
    /// </summary>
    void TrackAccelTimes()
    {
        if (logicPlayer.State == LogicPlayer.PlayerState.Playing)
        {
            if (!reachedVels[(int)AccelTimesToTrack.Accel0To100])
            {
                accelTimes[(int)AccelTimesToTrack.Accel0To100] += Time.deltaTime;
                reachedVels[(int)AccelTimesToTrack.Accel0To100] = (groundSpeed >= Utils.KmhToMs(100));
            }

            if (!reachedVels[(int)AccelTimesToTrack.Accel0To150])
            {
                accelTimes[(int)AccelTimesToTrack.Accel0To150] += Time.deltaTime;
                reachedVels[(int)AccelTimesToTrack.Accel0To150] = (groundSpeed >= Utils.KmhToMs(150));
            }

            if (!reachedVels[(int)AccelTimesToTrack.Accel0To200])
            {
                accelTimes[(int)AccelTimesToTrack.Accel0To200] += Time.deltaTime;
                reachedVels[(int)AccelTimesToTrack.Accel0To200] = (groundSpeed >= Utils.KmhToMs(200));
            }
        }
    }

    /// <summary>
    /// Clears every tracked timer and its reached flag so the next Playing run measures from zero.
    /// </summary>
    internal void ResetStats()
    {
        for (int i = 0; i < (int)AccelTimesToTrack.Count; i++)
        {
            accelTimes[i] = 0;
            reachedVels[i] = false;
        }
    }

    /// <summary>
    /// Insets each wheel's ellipse by 10% of the box size from its corner; because top is above
    /// bottom, height and dY are negative, e.g. top 0.3 and bottom 0.1 give dY -0.02 and a first
    /// wheel at y 0.28.
    /// </summary>
    void DebugRenderWheelsFriction(float left, float top, float right, float bottom)
    {
        float width = right - left;
        float height = bottom - top;

        DrawHelper.DrawQuad2D(left, top, right, bottom, new Color(0.5f, 0.1f, 0.2f));

        float dX = 0.1f * width;
        float dY = 0.1f * height;

        Vector2 pos0 = new Vector2(left  + dX, top + dY);
        Vector2 pos1 = new Vector2(right - dX, top + dY);
        Vector2 pos2 = new Vector2(left  + dX, bottom - dY);
        Vector2 pos3 = new Vector2(right - dX, bottom - dY);

        DrawWheelFrictionEllipse(wheels[0].collider, pos0);
        DrawWheelFrictionEllipse(wheels[1].collider, pos1);
        DrawWheelFrictionEllipse(wheels[2].collider, pos2);
        DrawWheelFrictionEllipse(wheels[3].collider, pos3);

        Vector2 dragForceCenter = new Vector2(0.5f * (left + right), 0.5f * (top + bottom));
        DebugRenderLocalForces(dragForceCenter);
    }

    /// <summary>
    /// Grounded wheels show an ellipse sized by their friction asymptotes, a force arrow scaled by
    /// 0.00001 and a ground-speed arrow scaled by 0.0001 / 0.03; an airborne wheel shows only a
    /// small black circle.
    /// </summary>
    void DrawWheelFrictionEllipse(WheelSim collider, Vector2 pos)
    {
        if (collider.IsGrounded)
        {
            float maxForwardForce = collider.forwardFriction.asymptoteValue * SidewaysRepelForceConstant;
            float maxSidewaysForce = collider.sidewaysFriction.asymptoteValue * SidewaysRepelForceConstant;
            DrawHelper.DrawEllipse2D(pos, maxSidewaysForce, maxForwardForce, Color.white);

            Vector2 forcePos = pos + new Vector2(0.00001f * collider.sideForceMagnitude, 0.00001f * collider.fwdForceMagnitude);
            DrawHelper.DrawArrow2D(pos, forcePos, new Color(1.0f, 0.3f, 0.0f));

            Vector2 speedPos = pos + new Vector2(0.0001f / 0.03f * collider.GroundSideSpeed, 0.0001f / 0.03f * collider.GroundFwdSpeed);
            DrawHelper.DrawArrow2D(pos, speedPos, Color.green);
        }
        else
        {
            DrawHelper.DrawCircle2D(pos, SidewaysRepelForceConstant, Color.black);
        }
    }

    void DebugRenderWheelsInfo(Vector2 pos)
    {
        for (int i = 0; i < 4; i++)
        {
            // i % 2 picks the column (left or right) and i / 2 the row, so front wheels 0 and 1
            // sit 0.2 above rear wheels 2 and 3.
            Vector2 offset = new Vector2((i % 2) * 0.15f, 0.2f - (i / 2) * 0.2f);
            Vector2 wheelPos = pos + offset;
            WheelSim wheelCol = wheels[i].collider;
            wheelCol.DrawWheelInfo(wheelPos);
        }
    }


    /// <summary>
    /// Forces are converted to car-local space and drawn as x (lateral) against z (forward).
    /// </summary>
    void DebugRenderLocalForces(Vector2 pos)
    {
        Vector3 localDragForce = transform.InverseTransformDirection(dragForce);
        localDragForce *= 0.0001f;  // arbitrary constant to scale and show better
        DrawHelper.DrawArrow2D(pos, pos + new Vector2(localDragForce.x, localDragForce.z), Color.red);

        Vector3 localDriftLateralForce = transform.InverseTransformDirection(driftLateralForce);
        localDriftLateralForce *= 10.0f / (mass * driftingLateralForceFactor);  // arbitrary constant to scale and show better
        DrawHelper.DrawArrow2D(pos, pos + new Vector2(localDriftLateralForce.x, localDriftLateralForce.z), Color.yellow);
    }

    void DebugRenderInputs(Vector2 topLeft)
    {
        Vector2 pos = topLeft;
        
        Vector2 levelTopLeft = pos - new Vector2(0, 0.025f);
        Vector2 levelBottomRight = levelTopLeft - new Vector2(-0.025f, 0.2f);
        DrawHelper.DrawText("throttle", pos);
        DrawHelper.DrawVerticalFillingBar(levelTopLeft, levelBottomRight, Throttle, Color.yellow);

        pos.x += 0.045f;
        levelTopLeft.x += 0.045f;
        levelBottomRight.x += 0.045f;
        DrawHelper.DrawText("brake", pos);
        DrawHelper.DrawVerticalFillingBar(levelTopLeft, levelBottomRight, Brake, Color.yellow);
        
        pos.x += 0.045f;
        levelTopLeft.x += 0.045f;
        levelBottomRight.x += 0.045f;
        DrawHelper.DrawText("handbrake", pos);
        float handbrake = Handbrake ? 1.0f : 0.0f;
        DrawHelper.DrawVerticalFillingBar(levelTopLeft, levelBottomRight, handbrake, Color.yellow);

        pos.x += 0.045f;
        levelTopLeft.x += 0.045f;
        levelBottomRight.x += 0.045f;
        DrawHelper.DrawText("steering", pos);
        // Maps steering from -1..1 onto the bar's 0..1 fill, so centred steering shows half full.
        float steer = 0.5f + 0.5f * Steer;
        DrawHelper.DrawVerticalFillingBar(levelTopLeft, levelBottomRight, steer, Color.yellow);

        pos.x += 0.045f;
        levelTopLeft.x += 0.045f;
        levelBottomRight.x += 0.045f;
    }

    void DebugRenderAccelTimes(Vector2 topLeft)
    {
        Vector2 pos = topLeft;
        string text = "Acceleration Times";
        DrawHelper.DrawText(text, pos);
        
        pos.y -= 0.025f;
        text = string.Format("0-100: {0:0.000}", accelTimes[(int)AccelTimesToTrack.Accel0To100]);
        DrawHelper.DrawText(text, pos);

        pos.y -= 0.025f;
        text = string.Format("0-150: {0:0.000}", accelTimes[(int)AccelTimesToTrack.Accel0To150]);
        DrawHelper.DrawText(text, pos);
        
        pos.y -= 0.025f;
        text = string.Format("0-200: {0:0.000}", accelTimes[(int)AccelTimesToTrack.Accel0To200]);
        DrawHelper.DrawText(text, pos);

        pos.y -= 0.025f;
    }

    #endregion

    #region Input Core
    /// <summary>
    /// Builds the controller for the player's input type and registers its callbacks; OnDestroy
    /// unregisters them.
    /// </summary>
    public void SetupInputs(PlayerSetupInfo playerSetupInfo)
    {
        playerInfo = playerSetupInfo;
        inputController = BaseInputController.CreateInputController(InputType, this);
        inputController.RegisterCallbacks(true);
    }
    #endregion

    #region Setup
    /// <summary>
    /// Only the rigidbody mass is refreshed; spring stiffness and wheel mass derived from mass in
    /// SetupWheel keep their Start values.
    /// </summary>
    public void UpdateAfterUpgrades()
    {
        rigidbody.mass = mass;
    }

    #region Setup
    /// <summary>
    /// Falls back to a child named "Body" when no body transform is assigned, and includes inactive
    /// renderers.
    /// </summary>
    void SetupBodyMeshes()
    {
        if (bodyMesh == null)
        {
            bodyMesh = transform.FindChild("Body");
        }

        if (bodyMesh != null)
        {
            bodyMeshes = bodyMesh.GetComponentsInChildren<MeshRenderer>(true);
        }
    }

    void SetupFXSystems()
    {
    }

    /// <summary>
    /// The rigidbody's own centre is captured before being overridden, so UpdateCenterOfMass can
    /// switch back to it when the car rolls far.
    /// </summary>
    void SetupCenterOfMass()
    {
        rigidbody.mass = mass;

        realCenterOfMass = rigidbody.centerOfMass;

        normalCenterOfMass = realCenterOfMass;
        if (centerOfMass != null)
        {
            normalCenterOfMass = centerOfMass.localPosition;
        }
        rigidbody.centerOfMass = normalCenterOfMass;

        Debug.Log("Car " + this.name + ". Original Inertia tensor = " + rigidbody.inertiaTensor + " replaced by " + intertiaTensor);
        rigidbody.inertiaTensor = intertiaTensor;

        // compute the car size from the box colliders
        BoxCollider[] boxColliders = this.GetComponentsInChildren<BoxCollider>(true);
        // For each box, y takes its top height above the car origin (local y plus centre y plus
        // half size), while x and z take the largest single box size, not a combined extent; box
        // rotation and scale are not applied.
        carSize = new Vector3(0, 0, 0);
        for (int colIndex = 0; colIndex < boxColliders.Length; ++colIndex)
        {
            BoxCollider box = boxColliders[colIndex];

            Vector3 localPos = box.transform.localPosition;
            float heightToBottomOfBox = localPos.y + box.center.y + 0.5f * box.size.y;

            carSize.y = Mathf.Max(carSize.y, heightToBottomOfBox);
            carSize.x = Mathf.Max(carSize.x, box.size.x);
            carSize.z = Mathf.Max(carSize.z, box.size.z);
        }
    }

    /// <summary>
    /// Converts the inspector thresholds to the radians and m/s units compared in
    /// UpdateDriftingSystem and UpdateDrag.
    /// </summary>
    void SetupDrifting()
    {
        minAngleToConsiderDrifting = Mathf.Deg2Rad * minAngleToConsiderDriftingDegs;
        minSpeedToConsiderDrifting = Utils.KmhToMs(minSpeedToConsiderDriftingKmh);
        angleForMaxDriftingEffect = Mathf.Deg2Rad * angleForMaxDriftingEffectDegs;
    }

    void SetupWheelColliders()
    {
        SetupWheelFrictionCurve();
        wheels[0] = SetupWheel(frontWheels[0], true);
        wheels[1] = SetupWheel(frontWheels[1], true);
        wheels[2] = SetupWheel(rearWheels[0], false);
        wheels[3] = SetupWheel(rearWheels[1], false);
        // Axle midpoints are taken in world space after SetupWheel has reparented the wheels, then
        // converted to car-local space.
        frontWheelsAxisPos = 0.5f * (frontWheels[0].position + frontWheels[1].position);
        rearWheelsAxisPos = 0.5f * (rearWheels[0].position + rearWheels[1].position);
        frontWheelsAxisPos = transform.InverseTransformPoint(frontWheelsAxisPos);
        rearWheelsAxisPos = transform.InverseTransformPoint(rearWheelsAxisPos);
    }

    /// <summary>
    /// Only the forward curve keeps these values; the sideways, steer and handbrake extremum and
    /// asymptote values set here are replaced from tyreConfig by UpdateWheelsFriction on every
    /// physics step.
    /// </summary>
    void SetupWheelFrictionCurve()
    {
        forwardWheelFrictionCurve = new WheelSlipFrictionCurveDesc();
        forwardWheelFrictionCurve.extremumSlip = tyreConfig.forwardExtremumSlip;
        forwardWheelFrictionCurve.extremumValue = tyreConfig.tyreEfficiency * tyreConfig.forwardFrictionExtremumValue;
        forwardWheelFrictionCurve.asymptoteSlip = tyreConfig.forwardAsymptoteSlip;
        forwardWheelFrictionCurve.asymptoteValue = tyreConfig.tyreEfficiency * tyreConfig.forwardFrictionAsymptoteValue;

        sidewaysWheelFrictionCurve = new WheelSlipFrictionCurveDesc();
        sidewaysWheelFrictionCurve.extremumSlip = tyreConfig.sidewaysExtremumSlip;
        sidewaysWheelFrictionCurve.extremumValue = 20;
        sidewaysWheelFrictionCurve.asymptoteSlip = tyreConfig.sidewaysAsymptoteSlip;
        sidewaysWheelFrictionCurve.asymptoteValue = 10;

        steerSidewaysWheelFrictionCurve = new WheelSlipFrictionCurveDesc();
        steerSidewaysWheelFrictionCurve.extremumSlip = tyreConfig.sidewaysExtremumSlip;
        steerSidewaysWheelFrictionCurve.extremumValue = 10;
        steerSidewaysWheelFrictionCurve.asymptoteSlip = tyreConfig.sidewaysAsymptoteSlip;
        steerSidewaysWheelFrictionCurve.asymptoteValue = 5;

        handbrakeWheelFrictionCurve = new WheelSlipFrictionCurveDesc();
        handbrakeWheelFrictionCurve.extremumSlip = tyreConfig.sidewaysExtremumSlip;
        handbrakeWheelFrictionCurve.extremumValue = 8;
        handbrakeWheelFrictionCurve.asymptoteSlip = tyreConfig.sidewaysAsymptoteSlip;
        handbrakeWheelFrictionCurve.asymptoteValue = 4;
    }

    /// <summary>
    /// Creates a collider object at the wheel's pose in its old parent and moves the wheel graphic
    /// under it; front wheels get an extra steer column under the car root that holds the collider.
    /// Each wheel receives suspension, friction, radius, mass, drive flags and optional smoke
    /// effects.
    /// </summary>
    Wheel SetupWheel(Transform wheelTransform, bool isFrontWheel)
    {
        speedForMaximumTurn = Utils.KmhToMs(speedForMaximumTurnKmh);
        speedForMinimumTurn = Utils.KmhToMs(speedForMinimumTurnKmh);

        // Add the wheel collider script to the right position and transform				
        GameObject wheelGO = new GameObject(wheelTransform.name + " Collider");
        wheelGO.transform.position = wheelTransform.position;
        wheelGO.transform.rotation = wheelTransform.rotation;
        wheelGO.transform.parent = wheelTransform.parent;

        wheelTransform.parent = wheelGO.transform;

        WheelSim wheelCol = wheelGO.AddComponent(typeof(WheelSim)) as WheelSim;
        wheelCol.suspensionSpring.upperPos = suspensionMinPos;
        wheelCol.suspensionSpring.lowerPos = suspensionMaxPos;
        float suspFWeightToDistribute = suspensionWeightDistributionFront * mass;
        float suspRWeightToDistribute = (1.0f - suspensionWeightDistributionFront) * mass;
        float g = UnityEngine.Physics.gravity.magnitude;

        // Spring travel is suspensionMaxPos when positive, otherwise half the full range; with min
        // -0.2 and max -0.05 it becomes 0.5 * 0.15 = 0.075.
        float suspLen = suspensionMaxPos;
        if(suspLen <= 0)
            suspLen = 0.5f * (suspensionMaxPos - suspensionMinPos);

        // Stiffness that holds half an axle's weight at full travel: with 1000 kg, 0.35 front, g
        // 9.81 and travel 0.1, front gives 175 * 9.81 / 0.1 = 17167.5 and rear 325 * 9.81 / 0.1 =
        // 31882.5.
        float suspFSpring = suspFWeightToDistribute * 0.5f * g / suspLen;
        float suspRSpring = suspRWeightToDistribute * 0.5f * g / suspLen;

        SuspensionDesc suspSpring = wheelCol.suspensionSpring;
        suspSpring.spring = ((isFrontWheel)? suspFSpring: suspRSpring);
        suspSpring.damper = suspensionDamper;
        wheelCol.suspensionSpring = suspSpring;

        wheelCol.sidewaysFriction = sidewaysWheelFrictionCurve;
        wheelCol.forwardFriction = forwardWheelFrictionCurve;

        #region Setup wheel radius and weight

        Renderer wheelRenderer = wheelTransform.GetComponentInChildren<Renderer>();
        
        // Radius is half the world-space bounds height of the first Renderer found on or under the
        // wheel, so each wheel transform needs one.
        float radius = 0.5f * wheelRenderer.bounds.size.y;
        wheelCol.radius = radius;

        wheelCol.wheelMass = 0.25f * wheelsMassProportion * mass;

        #endregion

        #region Wheel Types
        Wheel wheel = new Wheel();
        wheel.car = this;
        wheel.collider = wheelCol;
        wheel.wheelGraphic = wheelTransform;


        if (isFrontWheel)
        {
            wheel.steerWheel = true;
            wheel.driveWheel = tractionType == DriveWheelsType.FwdWheelsDrive || tractionType == DriveWheelsType.AllWheelsDrive;

            GameObject wheelSteerColGO = new GameObject(wheelTransform.name + " Steer Column");
            wheelSteerColGO.transform.position = wheelTransform.position;
            wheelSteerColGO.transform.rotation = wheelTransform.rotation;
            wheelSteerColGO.transform.parent = transform;

            wheelGO.transform.parent = wheelSteerColGO.transform;

            frontWheelRadius = radius;
        }
        else
        {
            wheel.steerWheel = false;
            wheel.driveWheel = tractionType == DriveWheelsType.RearWheelsDrive || tractionType == DriveWheelsType.AllWheelsDrive;

            rearWheelRadius = radius;
        }
        #endregion

        #region Instantiating smoke FX
        // Each wheel gets its own smoke instance, parented at the collider's origin and turned 180
        // degrees about y.
        GameObject smokeFX = (smokeFXPrefab != null) ? (Instantiate(smokeFXPrefab) as GameObject) : null;
        if (smokeFX != null)
        {
            smokeFX.name = wheelTransform.name + " FX";
            smokeFX.transform.parent = wheelGO.transform;
            smokeFX.transform.localEulerAngles = new Vector3(0, 180, 0);
            smokeFX.transform.localPosition = new Vector3(0, 0, 0);
            wheel.smokeFX = smokeFX.particleSystem;
        }
        #endregion

        return wheel;
    }

    /// <summary>
    /// The engine comes from serialized prefab data and is not created here.
    /// </summary>
    void SetupEngine()
    {
        DebugUtils.Assert(engine != null, "The engine is supposedly deserialized when from the prefab");
        engine.SetupEngine(this);
    }

    void SetupSkidmarks()
    {
        skidmarkManager = FindObjectOfType(typeof(SkidmarkManager)) as SkidmarkManager;
    }

    #endregion

    void SetupFakeCarShadow()
    {
        FakeCarShadow fakeShadow = GetComponentInChildren<FakeCarShadow>();
        if (fakeShadow != null)
        {
            fakeShadow.Car = this;
        }
    }
    #endregion

    #region General Methods/Functions
    /// <summary>
    /// Stops motion and clears modifiers, jump and drift states, engine and gearbox; an active
    /// boost is stopped but boostBar keeps its charge, which ResetBoost clears.
    /// </summary>
    public void ResetCar()
    {
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;

        slipperyTimer = 0;
        slipperyWheels = false;
        glued = false;
        gluedTimer = 0;
        jumping = false;
        drifting = false;
        timeJumping = 0.0f;

        if (boosting)
            StopBoosting();

        engine.Reset();
        gearbox.Reset();
        
        foreach (Wheel wheel in wheels)
        {
            if (wheel != null)
            {
                wheel.ResetVisuals();                
            }
        }
    }

    public void ResetBoost()
    {
        StopBoosting();
        boostBar = 0;
    }

    /// <summary>
    /// localEulerAngles.z lies in 0..360, so values above 180 are shifted into -180..180; a roll of
    /// 300 becomes -60, exceeding 45, and the real centre of mass is used.
    /// </summary>
    void UpdateCenterOfMass()
    {
        Vector3 nowCenterOfMass = normalCenterOfMass;

        float carRollAngle = transform.localEulerAngles.z;
        if (carRollAngle > 180.0f)
            carRollAngle -= 360.0f;
        if (Mathf.Abs(carRollAngle) > rollingAngleToUseRealCenterOfMassDegs)
        {
            nowCenterOfMass = realCenterOfMass;
        }

        rigidbody.centerOfMass = nowCenterOfMass;
    }

    /// <summary>
    /// Outside Playing and replay, the controller supplies its not-playing inputs instead of
    /// reading devices.
    /// </summary>
    void UpdateInputs()
    {
        if (inputController == null) return;

        if (logicPlayer.State == LogicPlayer.PlayerState.Playing || logicPlayer.InReplay)
        {
            inputController.UpdateInputs();
        }
        else
        {
            inputController.SetNotPlayingInputs();
        }
    }

    void UpdateWheelVisuals()
    {
        foreach (Wheel wheel in wheels)
            wheel.UpdateVisuals();
    }

    /// <summary>
    /// Drains the bar while boosting and ends the boost after boostDuration; otherwise a trigger
    /// starts one only with a full bar or InfiniteBoost. Drifting and qualifying air time then add
    /// charge through BoostBar, even during a boost.
    /// </summary>
    void UpdateBoost()
    {
        float dt = UnityEngine.Time.deltaTime;

        if (boosting)
        {
            boostTimer += dt;

            float rate = (1 / boostDuration);
            boostBar -= rate * dt;
            boostBar = Mathf.Max(boostBar, 0);

            if (boostTimer >= boostDuration)
            {
                StopBoosting();
            }
        }
        else
        {
            // A new boost can only start while none is running; with InfiniteBoost it can start
            // from a partial bar, which then drains to 0 and is clamped there.
            if (TriggerBoost)
            {
                if (boostBar >= 1.0f || InfiniteBoost)
                {
                    StartBoosting();
                }
            }
        }

        // earning boost

        if (drifting)
        {
            BoostBar += boostEarntPerSecDrifting * dt;
        }

        // check if jumping
        jumping = true;
        // The loop stops at the first grounded wheel, so jumping ends true only if none of the
        // wheels is grounded.
        for (int i = 0; jumping && i < wheels.Length; ++i)
            jumping = !wheels[i].collider.IsGrounded;

        // add time jumping

        if (jumping)
        {
            timeJumping += dt;

            // Air time below the threshold still accumulates but earns nothing; landing resets it
            // to zero.
            if (timeJumping >= minTimeInAirToConsiderJump)
            {
                BoostBar += boostEarntPerSecJumping * dt;
            }
        }
        else
        {
            timeJumping = 0.0f;
        }
    }

    /// <summary>
    /// Each start records a metrics event and fires BoostTriggered; boostTimer restarts from zero.
    /// </summary>
    internal void StartBoosting()
    {
        boosting = true;
        boostTimer = 0;

        MetricsManager.Instance.RecordMetricsEvent(new BoostUsedMetrics(logicPlayer));

        if (BoostTriggered != null)
        {
            BoostTriggered(this);
        }
    }

    private void StopBoosting()
    {
        boosting = false;
        boostTimer = 0;

        if (BoostFinished != null)
        {
            BoostFinished(this);
        }
    }

    /// <summary>
    /// Setter clamps into 0..1 and fires BoostBarFull only on the transition from below 1 to
    /// exactly 1, so adding charge to a full bar does not re-fire it.
    /// </summary>
    public float BoostBar
    {
        get { return boostBar; }
        set
        {
            float prevValue = boostBar;

            boostBar = Mathf.Clamp01(value);

            if (BoostBarFull != null)
            {
                if (boostBar == 1f && prevValue < 1f)
                {
                    BoostBarFull(this);
                }
            }
        }
    }

    /// <summary>
    /// Counts down both modifier timers per rendered frame and clears a modifier when its timer
    /// reaches zero.
    /// </summary>
    void UpdateModifiers()
    {
        if (slipperyWheels)
        {
            slipperyTimer -= UnityEngine.Time.deltaTime;
            if (slipperyTimer <= 0)
                slipperyWheels = false;
        }

        if (glued)
        {
            gluedTimer -= UnityEngine.Time.deltaTime;
            if (gluedTimer <= 0)
                glued = false;
        }
    }

    /// <summary>
    /// Lights come on above 0.1 brake input or with the handbrake held.
    /// </summary>
    void UpdateLights()
    {
        if (brakeLights != null)
        {
            bool lightsOn = (Brake > 0.1f) || Handbrake;

            brakeLights.SetActive(lightsOn);
        }
    }

    /// <summary>
    /// Quadratic drag per local axis: 10 m/s sideways with factor 0.2 gives -20, then times mass
    /// 1000 and a 0.02 s step gives -400 N. The car counts as airborne only when no wheel is
    /// grounded.
    /// </summary>
    void UpdateDrag(Vector3 relativeVelocity)
    {
        Vector3 dragForceNormalized = new Vector3(
            (-relativeVelocity.x * Mathf.Abs(relativeVelocity.x)),
            (-relativeVelocity.y * Mathf.Abs(relativeVelocity.y)),
            (-relativeVelocity.z * Mathf.Abs(relativeVelocity.z)));

        Vector3 dragFact = (!glued ? dragMultiplier : gluedDrag);

        bool isGrounded = false;
        for (int i = 0; i < wheels.Length && !isGrounded; i++)
        {
            isGrounded = wheels[i].collider.IsGrounded;
        }

        if (!isGrounded)
            dragFact *= dragMultiplierWhenInAir;

        Vector3 localDragForce = Vector3.Scale(dragFact, dragForceNormalized);

        if (drifting)
        {
            float driftingEffect;
            if (Handbrake)
            {
                driftingEffect = 1.0f;
            }
            else
            {
                // Maps velAngle from the minimum drift angle to the max-effect angle onto 0..1;
                // with 30 and 60 degrees, a 45 degree slide gives 0.5.
                driftingEffect = Mathf.Clamp01((Mathf.Abs(velAngle) - minAngleToConsiderDrifting) / (angleForMaxDriftingEffect - minAngleToConsiderDrifting));
            }
            // Full effect uses handbrakeDragLateralFactor (0.1), none uses
            // driftingMinDragLageralFactor (0.25); an effect of 0.5 gives 0.05 + 0.125 = 0.175.
            localDragForce.x *= driftingEffect * handbrakeDragLateralFactor + (1f - driftingEffect) * driftingMinDragLageralFactor;
        }

        Vector3 worldDragForce = transform.TransformDirection(localDragForce);

        // Inside FixedUpdate Unity's Time.deltaTime returns the fixed step, so this scales by the
        // physics step.
        dragForce = worldDragForce * rigidbody.mass * UnityEngine.Time.deltaTime;
        if (!isGrounded)
        {
            float gravityAir = overrideExtraGravityInAir ? newExtraGravityInAir : extraGravityWhenInAir;
            // Airborne, the vertical drag is replaced outright by the extra gravity force, which
            // is not scaled by the step.
            dragForce.y = -gravityAir * mass;
        }

        rigidbody.AddForce(dragForce);

        UpdateAngularDrag();
    }

    /// <summary>
    /// Damps by multiplying the local angular velocity directly rather than through
    /// rigidbody.angularDrag, then adds a righting term when tilted with few wheels down. Called
    /// from UpdateDrag each physics step and on collision enter.
    /// </summary>
    void UpdateAngularDrag()
    {
        Vector3 localAngularVelocity = transform.InverseTransformDirection(rigidbody.angularVelocity);

        // Timer 0.5 of 0.5 gives fraction 1 and factor 0.2 right after a hit; a negative timer
        // gives fraction 0 and factor 1, so no extra damping.
        float carToCarCollisionTimerFraction = Mathf.Max(carToCarCollisionTimer / carToCarCollisionAngularDragTimer, 0.0f);
        float carToCarCollisionFactor = Mathf.Lerp(1.0f, carToCarCollisionAngularDragFactor, carToCarCollisionTimerFraction);

        localAngularVelocity.x *= angularDragFactor.x * carToCarCollisionFactor;
        localAngularVelocity.z *= angularDragFactor.z * carToCarCollisionFactor;

        // Yaw is left undamped while drifting or steering, so turns and drift rotation are not
        // fought.
        if (!drifting && Mathf.Abs(Steer) < 0.1f)
        {
            localAngularVelocity.y *= angularDragFactor.y;
        }

        int wheelsGrounded = 0;
        for (int i = 0; i < wheels.Length; i++)
        {
            if (wheels[i].collider.IsGrounded)
                wheelsGrounded++;
        }

        Vector3 currentUp = transform.up;
        float currentDotWithUp = currentUp.y;
        // The righting term applies only when the car's up vector has y below 0.93969 and above
        // -0.5 and fewer than three wheels touch the ground.
        if (currentDotWithUp < 0.93969f && currentDotWithUp > -0.50000f && wheelsGrounded < 3)
        {
            // Angles are normalised to signed degrees, then turned into an opposing rate; a 40
            // degree roll with factor 0.5 adds about -0.349 rad/s about local z.
            Vector3 angularForce = MathUtils.NormalizeAnglesDegs(transform.eulerAngles);
            Vector3 dampTorque = new Vector3(
                -Mathf.Deg2Rad * angularForce.x * dampRotationFactor.x,
                0,
                -Mathf.Deg2Rad * angularForce.z * dampRotationFactor.z);
            localAngularVelocity += dampTorque;

            Logger.LogVerbose(LogChannels.GameLogic, "Applying angular force to go back upwards: " + dampTorque);
        }

        Vector3 worldAngularVelocity = transform.TransformDirection(localAngularVelocity);
        rigidbody.angularVelocity = worldAngularVelocity;

        carToCarCollisionTimer -= Time.fixedDeltaTime;
    }

    /// <summary>
    /// Recomputes the shared sideways and handbrake curve values from speed, steering, modifiers
    /// and drift state, then gives each wheel either its normal sideways curve or the handbrake
    /// curve.
    /// </summary>
    void UpdateWheelsFriction(Vector3 relativeVelocity)
    {
        bool driftHandBraking = drifting;
        // local players let the Drift Mechanic to depend on Handbrake input if User prefrence indicates so
        if (BaseInputController.IsLocalPlayer(InputType))
        {
            // For local players with hold-to-drift enabled, drift braking needs the handbrake
            // held; other input types use the drifting flag alone.
            driftHandBraking = driftHandBraking && (!UseHoldToDriftMechanic || Handbrake);
        }

        float relativeSpeedKmh = Utils.MsToKmh(relativeVelocity.z);

        // t grows with the square of forward speed: 50 km/h against a 100 km/h limit gives 0.25,
        // and reversing speed squares to a positive t as well.
        float t = GetFrictionTFromSpeed(relativeSpeedKmh, tyreConfig.speedForMinSidewaysFriction);
        float t_hb = GetFrictionTFromSpeed(relativeSpeedKmh, tyreConfig.speedForMinHandbrakeFriction);

        float frictionScale = (slipperyWheels ? slipperyCoef : 1f);

        // Steering 0.25 against a steeringForNoExtraLatFriction of 0.5 gives straightness 0.5,
        // halfway between normal and the extra straight-line lateral grip; the handbrake drops
        // straightness to 0.
        float straightness = Mathf.Clamp01(1f - Mathf.Abs(Steer) / tyreConfig.steeringForNoExtraLatFriction);
        if (Handbrake)
            straightness = 0.0f;
        float extraLateralScale = Mathf.Lerp(1f, tyreConfig.extraLateralFrictionNoSteering, straightness);
        float driftingEffectSmall = extraLateralScale * frictionScale;

        // Drifting cuts sideways grip to tyreParamsDriftingFactor; after a drift the scale rises
        // linearly back toward 1 as outOfDriftTimer empties.
        float extremumOrAsymptoteScale = 1.0f;
        if (drifting)
        {
            extremumOrAsymptoteScale = tyreParamsDriftingFactor;
        }
        else if (outOfDriftTimer > 0.0f)
        {
            float normalizedOutOfTimer = outOfDriftTimer / outOfDriftDuration;
            extremumOrAsymptoteScale = Mathf.Lerp(1.0f, tyreParamsDriftingFactor, normalizedOutOfTimer);
            driftingEffectSmall *= extremumOrAsymptoteScale;
        }

        // Front wheels lose sideways grip as speed rises toward speedForMinSidewaysFriction; rear
        // wheels keep the max values at all speeds.
        steerSidewaysWheelFrictionCurve.extremumValue = driftingEffectSmall * Mathf.Lerp(tyreConfig.sidewaysFrictionExtremumMaxValue, tyreConfig.sidewaysFrictionExtremumMinValue, t);
        steerSidewaysWheelFrictionCurve.asymptoteValue = driftingEffectSmall * Mathf.Lerp(tyreConfig.sidewaysFrictionAsymptoteMaxValue, tyreConfig.sidewaysFrictionAsymptoteMinValue, t);

        sidewaysWheelFrictionCurve.extremumValue = driftingEffectSmall * tyreConfig.sidewaysFrictionExtremumMaxValue;
        sidewaysWheelFrictionCurve.asymptoteValue = driftingEffectSmall * tyreConfig.sidewaysFrictionAsymptoteMaxValue;

        float handbrakeExtremumMin = extremumOrAsymptoteScale * tyreConfig.handbrakeFrictionExtremumMinValue;
        float handbrakeExtremumMax = extremumOrAsymptoteScale * tyreConfig.handbrakeFrictionExtremumMaxValue;
        float handbrakeAsympoteMin = extremumOrAsymptoteScale * tyreConfig.handbrakeFrictionAsymptoteMinValue;
        float handbrakeAsympoteMax = extremumOrAsymptoteScale * tyreConfig.handbrakeFrictionAsymptoteMaxValue;
        // The handbrake curve also falls with speed, using its own speed limit, and is further
        // scaled by the drift state and slipperiness.
        handbrakeWheelFrictionCurve.extremumValue = frictionScale * Mathf.Lerp(handbrakeExtremumMax, handbrakeExtremumMin, t_hb);    // handbrake friction happens at the rear wheels
        handbrakeWheelFrictionCurve.asymptoteValue = frictionScale * Mathf.Lerp(handbrakeAsympoteMax, handbrakeAsympoteMin, t_hb);

        foreach (Wheel wheel in wheels)
        {
            // Front wheels keep normal friction unless drift braking; rear wheels switch to the
            // handbrake curve when the handbrake is held or drift braking; braking while moving
            // forward restores normal friction on every wheel.
            bool useNormalFriction = (!driftHandBraking && (!Handbrake || wheel.steerWheel)) ||
                        (Brake != 0f && relativeVelocity.z > 0f);

            if (useNormalFriction)
            {
                if (wheel.steerWheel)
                {
                    wheel.collider.SetFrictionCurves(forwardWheelFrictionCurve, steerSidewaysWheelFrictionCurve);
                }
                else
                {
                    wheel.collider.SetFrictionCurves(forwardWheelFrictionCurve, sidewaysWheelFrictionCurve);
                }
            }
            else
            {
                wheel.collider.SetFrictionCurves(forwardWheelFrictionCurve, handbrakeWheelFrictionCurve);
            }
        }
    }

    /// <summary>
    /// Decides the drifting flag from speed and slide angle, slippery wheels and the crash timer,
    /// and starts the grip recovery timer when a drift ends.
    /// </summary>
    void UpdateDriftingSystem(Vector3 relativeVelocity)
    {
        float deltaTime = Time.fixedDeltaTime;

        crashDriftTimer = Mathf.Max(0, crashDriftTimer - deltaTime);
        outOfDriftTimer = Mathf.Max(0.0f, outOfDriftTimer - deltaTime); // continue out of drift

        // calc velAngle
        velAngle = 0;
        // Below 0.1 m/s velAngle stays 0, so a nearly stopped car never counts as sliding.
        if (relativeVelocity.sqrMagnitude > Car.SidewaysRepelForceConstant)
        {
            velAngle = Mathf.Atan2(relativeVelocity.x, relativeVelocity.z);
        }
        if (velAngle < -Mathf.PI)
            velAngle += Mathf.PI * 2f;
        if (velAngle > Mathf.PI)
            velAngle -= Mathf.PI * 2f;

        float absVelAngle = Mathf.Abs(velAngle);

        // logic of whether it's drifting
        bool speedEnough = (groundSpeed >= minSpeedToConsiderDrifting);
        // Thresholds use defaults of 60 km/h (16.7 m/s) and 30 degrees (0.524 rad), and the car
        // must be moving forward, so reversing does not start a drift.
        bool velAngleEnough = (absVelAngle >= minAngleToConsiderDrifting) && (relativeVelocity.z > 0);
        bool startDrifting = speedEnough && velAngleEnough;
        bool prevDrifting = drifting;

        drifting = startDrifting || slipperyWheels || crashDriftTimer > 0;

        // Runs only on the step a drift ends, resetting the grip recovery timer and angular drag.
        if (prevDrifting && !drifting)
        {
            outOfDriftTimer = outOfDriftDuration;
            rigidbody.angularDrag = normalAngularDrag;
        }

        // if I stop drifting, then drifting is not initiated by crash
        if (startDrifting || slipperyWheels || !drifting)
        {
            // The crash flag survives only while the crash timer alone keeps the drift going.
            driftInitiatedByCrash = false;
        }
    }

    void ApplyThrottle(Vector3 relativeVelocity)
    {
        // update torque
        float torque = engine.GetTorqueOnDriveWheels();
        // Non-drive wheels are never given motor torque here.
        foreach (Wheel wheel in wheels)
        {
            if (wheel.driveWheel)
            {
                wheel.collider.MotorTorque = torque;
            }
        }

        // update brake torque
        float brakeU = (gearbox.currentGear >= 0) ? Brake : Throttle;
        // A negative currentGear makes throttle the braking input, so brake input does not brake
        // in reverse.
        float braking = brakeU * brakeTorque;
        engine.brakeTorqueApplied = braking;
        bool handBraking = Handbrake && !UseHoldToDriftMechanic; // manual handbrake only when the hold-to-drift mechanic is off
        
        // Below 5 m/s (18 km/h) with neither pedal pressed, the handbrake engages automatically to
        // hold the car still.
        if (groundSpeed < 5 && Brake == 0 && Throttle == 0)
        {
            handBraking = true;
        }

        foreach (Wheel wheel in wheels)
        {
            float handBrakeTorqueToUse = 0f;
            // Handbrake torque goes only to non-steering (rear) wheels.
            if (!wheel.steerWheel && handBraking)
            {
                handBrakeTorqueToUse = handBrakeTorque;
            }

            wheel.collider.BrakeTorque = braking;
            wheel.collider.HandBrakeTorque = handBrakeTorqueToUse;
        }
    }

    /// <summary>
    /// Only while drifting with at least one front wheel grounded: sets yaw from steering, pushes
    /// back against slide beyond the drift threshold, adds forward drive scaled by throttle, and
    /// lowers angular drag.
    /// </summary>
    void ApplySteering(Vector3 relativeVelocity)
    {
        // determine if at least one steering wheel is grounded
        bool areSteerWheelsGrounded = false;
        if (drifting)
        {
            int numSteerWheelsGrounded = 0;
            foreach (Wheel wheel in wheels)
            {
                if (wheel.steerWheel && wheel.collider.IsGrounded)
                {
                    numSteerWheelsGrounded++;
                }
            }
            areSteerWheelsGrounded = numSteerWheelsGrounded > 0;
        }

        if (areSteerWheelsGrounded)
        {
            Vector3 angularVel = rigidbody.angularVelocity;
            // Steering directly sets yaw rate, replacing whatever rotation the car had about y.
            angularVel.y = steerAngularVelWhenDrifting * Steer;
            if(slipperyWheels) // slipperiness on terrain affects steeringAngularVel
            {
                float smoothPct = Mathf.Min(1f, Time.deltaTime * SlipperyAnglePropConst);
                float newAngularVelY = angularVel.y;
                angularVel.y = Mathf.Lerp(rigidbody.angularVelocity.y, newAngularVelY, smoothPct);
            }
            // While crashDriftTimer is running, the collision-driven yaw is not replaced by
            // steering.
            if (crashDriftTimer == 0)
            {
                rigidbody.angularVelocity = angularVel;
            }

            // Only the part of the slide beyond the drift threshold is opposed: 45 degrees against
            // 30 gives an error of 0.262 rad.
            float errorAngle = (velAngle > 0) ? velAngle - minAngleToConsiderDrifting : velAngle + minAngleToConsiderDrifting;
            // Squared error keeps the sign through Abs: 0.262 squared times 1e4 gives -685, then
            // times 1000 kg and 0.02 s about -13700 N toward the car's left, with 0.75 of its
            // magnitude forward at full throttle.
            float lateralForceAmount = -errorAngle * Mathf.Abs(errorAngle) * driftingLateralForceFactor;

            // convert to forces into newtons
            float lateralForceValue = lateralForceAmount * mass * Time.fixedDeltaTime;

            // acceleration while drifting
            float forwardForceValue = driftingForwardForceRatio * Mathf.Abs(lateralForceValue);
            // scale the forward force by the throttle
            forwardForceValue *= Throttle;
            
            // no forward force when the drift was initiated by a crash
            if(driftInitiatedByCrash) 
            	forwardForceValue = 0.0f;
            
            // make it turn after a crash
            if(driftInitiatedByCrash)
            {
               // A crash-started drift replaces all angular velocity with crashAngularVel about y,
               // even while crashDriftTimer is running.
               rigidbody.angularVelocity = new Vector3(0f, crashAngularVel, 0f);
            }

            Vector3 driftForceLocal = new Vector3(lateralForceValue, 0f, forwardForceValue);

            driftLateralForce = transform.TransformDirection(driftForceLocal);
            // Slippery ground weakens the drift force by slipperyCoef.
            if (slipperyWheels) // slipperiness on terrain affects driftforce
                driftLateralForce *= slipperyCoef;
            rigidbody.AddForce(driftLateralForce);

            // angular drag while drifting
            rigidbody.angularDrag = driftingAngularDrag;


        }
        else
        {
            driftLateralForce = Vector3.zero;
        }
    }
    
    /// <summary>
    /// Adds boostExtraForce along the car's forward axis every physics step while the boosting flag
    /// is set.
    /// </summary>
    void ApplyBoostForces()
    {
        if (!boosting)
            return;

        Vector3 boostForceDir = this.transform.forward;
        Vector3 boostForce = boostExtraForce * boostForceDir;

        rigidbody.AddForce(boostForce);
    }

    /// <summary>
    /// The timer is reduced before the force is added, so the step that runs it out still applies
    /// the force; 0.1 s at a 0.02 s step gives about five steps, with angular velocity added each
    /// step.
    /// </summary>
    void ApplyExplosionForces()
    {
        if (!applyExplosionForces)
            return;

        explosionTimer -= Time.fixedDeltaTime;
        applyExplosionForces = (explosionTimer > 0);

        Vector3 force = explosionForce;
        rigidbody.AddForce(force);
        rigidbody.angularVelocity += explosionAngularVel;
    }

    /// <summary>
    /// 30 and 200 km/h with turns 10 and 3: at 115 km/h t is 0.5, giving 6.5.
    /// </summary>
    public float GetMaxWheelsTurningAngle()
    {
        float t = (groundSpeed - speedForMaximumTurn) / (speedForMinimumTurn - speedForMaximumTurn);
        t = Mathf.Clamp01(t);
        float wheelsTurnAngle = Mathf.Lerp(maximumTurn, minimumTurn, t);

        return wheelsTurnAngle;
    }

    /// <summary>
    /// Parameter slipperyCoef shadows the field; a new call replaces both the coefficient and the
    /// remaining time.
    /// </summary>
    public void SetSlipperyWheels(float slipperyCoef, float timer)
    {
        slipperyWheels = true;
        this.slipperyCoef = slipperyCoef; 
        slipperyTimer = timer;
    }

    public void SetGluedWheels(float dragCoef, Vector3 minDrag, float timer)
    {
        glued = true;
        gluedTimer = timer;

        // Each axis takes the larger of the floor and the scaled normal drag; coefficient 10 on
        // (0.2, 0.5, 0.01) gives (2, 5, 0.1) before the floor.
        gluedDrag.x = Mathf.Max(minDrag.x, dragCoef * dragMultiplier.x);
        gluedDrag.y = Mathf.Max(minDrag.y, dragCoef * dragMultiplier.y);
        gluedDrag.z = Mathf.Max(minDrag.z, dragCoef * dragMultiplier.z);
    }

    #endregion

    #region Helpers
    
    /// <summary>
    /// Returns 1 at or above speedForMinFriction, otherwise the squared speed ratio, clamped to
    /// 0..1.
    /// </summary>
    public float GetFrictionTFromSpeed(float speed, float speedForMinFriction)
    {
        float t = 1;
        if (speed < speedForMinFriction)
        {
            t = speed * speed / (speedForMinFriction * speedForMinFriction);
            t = Mathf.Clamp01(t);
        }
        return t;
    }
    
    /// <summary>
    /// Zero counts as matching any sign, since the product is then 0.
    /// </summary>
    public static bool HaveTheSameSign(float a, float b)
    {
        return a * b >= 0;
    }

    /// <summary>
    /// Stores the explosion force, angular velocity and duration that ApplyExplosionForces applies
    /// every physics step until the timer runs out.
    /// </summary>
    public void AffectedByExplosion(Vector3 force, Vector3 angularVel, float time, float timeToStartReducingForce)
    {
        applyExplosionForces = true;
        explosionForce = force;
        explosionAngularVel = angularVel;
        explosionTimer = time;
        timeToStartReducingExplosionForce = timeToStartReducingForce;
        // UpdateDrag and UpdateWheelsFriction see this drift at the next physics step, but
        // UpdateDriftingSystem then recomputes the flag.
        drifting = true;
    }

    #endregion

    #region Collisions

    /// <summary>
    /// A hit counts as car-to-car only when the other rigidbody carries a Car component.
    /// </summary>
    bool IsCarToCarCollision(Collision collision)
    {
        return (collision.rigidbody && collision.rigidbody.GetComponent<Car>() != null);
    }

    /// <summary>
    /// Static geometry without a rigidbody counts as environment.
    /// </summary>
    bool IsCarToEnvCollision(Collision collision)
    {
        return (collision.rigidbody == null);
    }

    /// <summary>
    /// Point is the mean contact position; normals are summed and then normalised. Callers
    /// guarantee at least one contact before dividing by the count.
    /// </summary>
    void AverageColPointAndNormal(Collision collision, out Vector3 point, out Vector3 normal)
    {
        point = Vector3.zero;
        normal = Vector3.zero;
        foreach (ContactPoint contact in collision.contacts)
        {
            point += contact.point;
            normal += contact.normal;
        }
        point /= collision.contacts.Length;
        normal.Normalize();
    }

    void HandleCarToCarCollision(Collision collision)
    {
        var collidedCar = collision.rigidbody.GetComponent<Car>();
        if (collision.contacts.Length == 0 || collidedCar == null)
            return;

        Vector3 colPoint;
        Vector3 colNormal;
        AverageColPointAndNormal(collision, out colPoint, out colNormal);
        
        // Avoid Vertical Collision
        if (Mathf.Abs(colNormal.y) > 0.70710678f)
            return;

        // Avoid hits on the front of this car
        Vector3 localColPos = transform.InverseTransformPoint(colPoint);
        // Contacts ahead of 70% of the front axle's z, the car's nose, are ignored, so the car
        // doing the ramming is not pushed back.
        if (localColPos.z >= 0.7f * frontWheelsAxisPos.z)
            return;

        // The normal is flattened so the push is purely horizontal.
        colNormal.y = 0;
        colNormal.Normalize();
            

        float playerAggressiveMultiplier = 1f;
        // if it's ai hitting it's less repelled. if it's ai being hit, the impact is more noticeable
        if (inputController.Type != global::InputType.AI) playerAggressiveMultiplier /= 2;
        
        // Human hit by AI halves the push, AI hit by human doubles it, and same-type pairs stay at
        // 1.
        if (collidedCar.inputController.Type != global::InputType.AI) playerAggressiveMultiplier *= 2;
        
        
        // massFactor divides by this car's mass while normalAmount multiplies by it, so the push
        // is 0.01 times the other car's mass, the multiplier and impact strength.
        float impactStrength = collision.impactForceSum.magnitude;

        // if we're hitting with much more mass then we push more
        float massFactor = collidedCar.mass / this.mass;
        
        // I want to cancel the impact force of the other car that is hitting this car, 
        // so the force must be inverted 
        float normalAmount = Car.SidewaysRepelForceConstant * massFactor * playerAggressiveMultiplier * impactStrength * this.mass;
        
        // The sign check below flips the force when it points toward the side of the car where
        // contact happened, so the push always leads away from that side.
        Vector3 normalForce =  colNormal * normalAmount;      
        // compare if the force must be inverted depending on the driection between collider angularSpeed and the colision point
        // by this way i can ensure that the nomal force, the one that make the head on sideway effect is applied correctly 
        float dotC = Vector3.Dot(colPoint - this.transform.position, this.transform.right);
        float dotN = Vector3.Dot(normalForce, this.transform.right);
        if (dotC * dotN > 0)
        {
            normalForce = -normalForce;
        }


        rigidbody.AddForce(normalForce, ForceMode.Force);
        
        // calc angular velocity
        Vector3 localColPoint = transform.InverseTransformPoint(colPoint);
        // Point and force go to car-local space so the cross product yields yaw about the car's
        // own up axis.
        Vector3 localForce = transform.InverseTransformDirection(normalForce);
        
        crashAngularVel = GetCarToCarCollisionTorque(localColPoint, localForce);

        // Only AI cars are thrown into a crash drift by a car hit.
        if(playerInfo.InputType == global::InputType.AI)
        {
            crashDriftTimer = CalculateTimeToDriftAfterCrash(crashAngularVel, impactStrength, massFactor);
            driftInitiatedByCrash = true;
        }
        
        lastColToCarPos = colPoint;
        lastColToCarForce = normalForce;

        // Restarts the temporary roll and pitch damping that UpdateAngularDrag fades out.
        carToCarCollisionTimer = carToCarCollisionAngularDragTimer;
    }

    void HandleCarToEnvCollision(Collision collision)
    {
        if (collision.contacts.Length == 0)
            return;

        Vector3 colPoint;
        Vector3 colNormal;
        AverageColPointAndNormal(collision, out colPoint, out colNormal);

        // Normals with y above 0.7071 are treated as landings; the rest become sideways wall
        // pushes.
        if (Mathf.Abs(colNormal.y) > 0.70710678f)
        {
            HandleLanding(collision, colNormal, colPoint);           
        }
        else
        {   // sideways                  
            // Push equals impact strength times mass along the normal, flipped away from the
            // contact side of the car.
            float normalAmount = 1.0f * collision.impactForceSum.magnitude * mass;
            Vector3 normalForce = normalAmount * colNormal;            
            float dotC = Vector3.Dot(colPoint - transform.position, transform.right);
            float dotN = Vector3.Dot(normalForce, transform.right);
            if (dotC * dotN > 0)
            {
                normalForce = -normalForce;
            }

            // The wall push is applied at the centre-of-mass height so it does not tip the car;
            // without the centerOfMass transform, the rigidbody's own centre of mass is used.
            colPoint.y = (centerOfMass != null) ? centerOfMass.position.y : rigidbody.worldCenterOfMass.y;
            // The wall push is applied at the contact's horizontal position but at centre-of-mass
            // height.
            rigidbody.AddForceAtPosition(normalForce, colPoint);

            lastColToEnvPos = colPoint;
            lastColToEnvForce = normalForce;
        }
    }

    /// <summary>
    /// Gives a forward impulse on hard landings: the fall must exceed 5 m/s, and landings closer
    /// together than MinTimeBetweenLandingsToApplyBoost are ignored.
    /// </summary>
    void HandleLanding(Collision collision, Vector3 colNormal, Vector3 colPoint)
    {
        if (Mathf.Abs(colNormal.y) < Mathf.Sqrt(0.5f) ||
            rigidbody.velocity.y > -5.0f)
            return;

        if (timeSinceLastLandingBoost < MinTimeBetweenLandingsToApplyBoost)
            return;

        Vector3 upwardForce = new Vector3(0,0,0);

        // Impulse is 0.1 * mass * |vertical relative speed|: 1000 kg landing at 8 m/s gives 800
        // N·s.
        float vely = collision.relativeVelocity.y;
        float deltamass = mass * Mathf.Abs(vely);
        float boostamount = 0.1f * deltamass;

        Vector3 boostDir = transform.forward;
        boostDir.y = 0;
        boostDir.Normalize();
        // Direction is the car's forward axis flattened to horizontal, so the impulse carries the
        // car onward rather than upward.
        upwardForce = boostamount * boostDir;
        rigidbody.AddForce(upwardForce, ForceMode.Impulse);
        timeSinceLastLandingBoost = 0f;

        lastColToEnvPos = colPoint;
        lastColToEnvForce = upwardForce;
    }
    
    /// <summary>
    /// Result lies in 0..maxAngularVelForCrash: a cross product y of 300 becomes 0.6, then 0.36,
    /// then about 2.26 rad/s with 2π.
    /// </summary>
    float GetCarToCarCollisionTorque(Vector3 localImpactPoint, Vector3 localForce)
    {
        float torque = Vector3.Cross(localImpactPoint, localForce).y;
        
        torque *= 0.002f; // changing a little the scale
        torque *= torque; // it will always be positive
        torque = Mathf.Clamp(torque, -1, 1); // no more than 1 in any direction, since torque has the same direction than angularVel
        torque *= maxAngularVelForCrash;
        return torque;
    }

    // collisionTorque is a value between 0 and maxAngularVelForCrash
    // Determines what angularVel will have the car upon the collision!
    // impactStrength is the value of collision.impactForceSum.magnitude
    float CalculateTimeToDriftAfterCrash(float collisionTorque, float impactStrength, float massFactor)
    {
        // Normalised crash yaw, capped at 1.
        float halfCollisionTorque = Mathf.Min(collisionTorque / maxAngularVelForCrash, 1);

        // distanceToCenter is massFactor * impactStrength * 0.01, so weak hits give short drifts
        // even when the yaw is large.
        float distanceToCenter = massFactor * impactStrength * Car.SidewaysRepelForceConstant;
        float factor = Mathf.Min(halfCollisionTorque, distanceToCenter);
        // Maps 0..1 onto 0..1 with an eased curve: 0.5 gives 0.5 * 0.5 * 2.75 = 0.6875, or about
        // 0.34 s with a 0.5 s maximum.
        factor = 0.5f * factor * (3 - factor * factor); //cubic easing function
        
        float drifttime = factor * maxTimeDriftingAfterCrash;
        return drifttime;

    }

    #endregion

    #region LOD
    /// <summary>
    /// LODObject components, inactive ones included, are gathered on the first call and cached, so
    /// components added later are not included.
    /// </summary>
    public void SetLOD(int lod, bool forced)
    {
        if (LODObjs == null)
        {
            LODObjs = this.GetComponentsInChildren<LODObject>(true);
        }

        foreach (LODObject obj in LODObjs)
        {
            obj.SetLOD(lod, forced);
        }
    }
    #endregion
}
