/*
 * Drives a rocket launch in a cinematic scene with physics: a play call resets the vehicle to its
 * cached start pose, draws random trajectory values and arms the launch, after which FixedUpdate
 * pushes the Rigidbody with a ramping main thrust and a ramping torque. On failure, Update counts
 * time and frames toward the first entry in launchExplosions, and each explosion then schedules
 * the next, turning on one random particle object, shrinking and hiding vehicle parts and
 * optionally playing audio. A failure also registers a one-shot callback that, after the launch
 * offset, jumps the current timeline forward a random amount. Awake and both play methods run
 * ResetLaunch before anything else.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

using Valrovel.View;

public class LaunchVehiclePhysics : MonoBehaviour
{
    /// <summary>
    /// Chooses how mainForceCurrent ramps toward mainForce in FixedUpdate: MoveTowards adds a fixed
    /// step per physics tick, Lerp closes a fraction of the remaining gap.
    /// </summary>
    public enum EInterpolationType { MoveTowards, Lerp }

    /// <summary>
    /// One stage of the failure explosion chain, taken in array order; its offset is measured from
    /// the previous stage, or from the reset for the first stage, in seconds or frames depending on
    /// offsetType.
    /// </summary>
    [System.Serializable]
    public class LaunchExplosion
    {
        public enum EOffsetType { Time, Frames }

        /// <summary>
        /// A set of candidate particle objects limited to certain cinematic binding types; a null
        /// or empty type list makes the group apply to every type. The optimised array is used
        /// instead of the normal one when optimised particles are on.
        /// </summary>
        [System.Serializable]
        public struct ExplosionGroup
        {
            public CinematicBinding.Type[] validTypesForLaunchAnimations;
            public GameObject[] explosionObjects;
            public GameObject[] optimisedExplosionObjects;
        }

        public ExplosionGroup[] explosionGroups;
        public EOffsetType offsetType;
        /// <summary>
        /// Seconds range used when offsetType is Time; drawn with the float Random.Range, so both
        /// ends can occur.
        /// </summary>
        [ShowIf("IsTimeOffset")]
        public float minTimeOffset;
        [ShowIf("IsTimeOffset")]
        public float maxTimeOffset;
        /// <summary>
        /// Frame range used when offsetType is Frames; the integer Random.Range excludes the max,
        /// so 2 and 5 give 2, 3 or 4.
        /// </summary>
        [HideIf("IsTimeOffset")]
        public int minFramesOffset;
        [HideIf("IsTimeOffset")]
        public int maxFramesOffset;
        
        /// <summary>
        /// When set, the previous stage's objects are turned off as this one fires; it has no
        /// effect on the first stage.
        /// </summary>
        public bool hidePreviousExplosion;
        /// <summary>
        /// Chooses between hiding the cached modules selected by the flags below and hiding the
        /// whole vehicle container through hideVehicle.
        /// </summary>
        public bool useVehicleParts;
        [HideIf("useVehicleParts")]
        public bool hideVehicle;
        [ShowIf("useVehicleParts")]
        public bool hideBooster;
        [ShowIf("useVehicleParts")]
        public bool hideConnectorBottom;
        [ShowIf("useVehicleParts")]
        public bool hideUpper;
        [ShowIf("useVehicleParts")]
        public bool hideConnectorTop;
        [ShowIf("useVehicleParts")]
        public bool hideFairing;
        /// <summary>
        /// Seconds over which each hidden part shrinks to zero scale before it is deactivated; zero
        /// or less deactivates it at once.
        /// </summary>
        public float hideVehicleDuration;
        public bool useAudioClip;
        [ShowIf("useAudioClip")]
        public AudioClipId audioClipId;

        /// <summary>
        /// Called from OnValidate so each explosion has at least one group; the default group has
        /// an empty type list and therefore matches any binding type.
        /// </summary>
        public void Validate()
        {
            if (explosionGroups == null || explosionGroups.Length == 0)
            {
                explosionGroups = new ExplosionGroup[] {
                    new ExplosionGroup()
                    {
                        validTypesForLaunchAnimations = new CinematicBinding.Type[0]
                    }
                };
            }
        }

        public bool IsTimeOffset { get { return offsetType == EOffsetType.Time; } }

        /// <summary>
        /// Lazily yields the non-null objects of every group that matches the binding type, where
        /// None matches every group. Unless bypassQualitySettings is set, a present Controller's
        /// graphics setting replaces the useOptimisedParticles argument, so the caller's value only
        /// counts when there is no Controller. Example: asking for type A, a group listing A and B
        /// and a group with an empty list both contribute, while a group listing only B does not.
        /// </summary>
        public IEnumerable<GameObject> GetExplosionObjects(CinematicBinding.Type cinematicBindingType = CinematicBinding.Type.None, bool useOptimisedParticles = false, bool bypassQualitySettings = false)
        {
            foreach (var explosionGroup in explosionGroups)
            {
                if (cinematicBindingType == CinematicBinding.Type.None || explosionGroup.validTypesForLaunchAnimations == null || explosionGroup.validTypesForLaunchAnimations.Length == 0 || explosionGroup.validTypesForLaunchAnimations.Contains(cinematicBindingType))
                {
                    if (Controller.Instance != null && !bypassQualitySettings)
                    {
                        useOptimisedParticles = Controller.Instance.settings.graphics.optimisedParticles;
                    }

                    if (useOptimisedParticles)
                    {
                        foreach (var obj in explosionGroup.optimisedExplosionObjects)
                        {
                            if (obj != null) { yield return obj; }
                        }
                    }
                    else
                    {
                        foreach (var obj in explosionGroup.explosionObjects)
                        {
                            if (obj != null) { yield return obj; }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Random ranges for one outcome's steering; the play methods draw from them a torque target, a
    /// torque ramp rate, a start delay and a per-axis offset vector.
    /// </summary>
    [System.Serializable]
    public struct Trajectory
    {
        private EInterpolationType interpolationType;
        [Tooltip("Min max trajectory force")]
        public MinMax force;
        [Tooltip("Min trajectory force offset point (determines trjectory direction)")]
        public Vector3 forceOffsetMin;
        [Tooltip("Max trajectory force offset point (determines trjectory direction)")]
        public Vector3 forceOffsetMax;
        [Tooltip("Min max trajectory acceleration")]
        public MinMax acceleration;
        [Tooltip("Min max delay until trajectory acceleration is applied")]
        public MinMax accelerationOffsetTime;

        public void Validate(EInterpolationType interpolationType)
        {
            this.interpolationType = interpolationType;
        }
    }

    /// <summary>
    /// Float range handed to Random.Range by the play methods.
    /// </summary>
    [System.Serializable]
    public struct MinMax
    {
        public float min;
        public float max;
    }

    public LaunchCinematicSceneController sceneController;
    public Rigidbody rigidbody;    
    [Header("Main")]
    [Tooltip("Main Thurst Force for rocket")]
    public float mainForce = 1000000f;
    public EInterpolationType interpolationType;
    /// <summary>
    /// Lerp factor per second: with a 0.02 s fixed step and 0.05, each tick closes 0.1% of the gap
    /// between mainForceCurrent and mainForce, so thrust approaches the target without quite
    /// reaching it.
    /// </summary>
    [HideIf("IsMoveTowards")]
    [Tooltip("Acceleration of main thrust force")]
    public float mainForceAcceleration = 0.05f;
    /// <summary>
    /// Units per second added by MoveTowards: with a 0.02 s step, 70000 adds 1400 per tick and
    /// reaches 1000000 after about 715 ticks.
    /// </summary>
    [ShowIf("IsMoveTowards")]
    [Tooltip("Speed of main thrust force")]
    public float mainForceSpeed = 70000f;
    /// <summary>
    /// Measured in seconds against timeSinceLaunch; until it passes, the Rigidbody stays kinematic
    /// and onLaunchActive is not called.
    /// </summary>
    [Tooltip("Frame when main thrust force starts being applied")]
    public float launchOffsetTime = 4.2f;
    [Tooltip("Frame when main thrust force starts being applied")]
    [HideInInspector]
    public uint launchOffsetFrames = 56;

    #region Success/Failure

    [Header("Success")]
    public Trajectory successTrajectory;

    [Header("Failure")]
    public Trajectory failureTrajectory;
    [Space]
    [HideInInspector]
    public float minTrajectoryForce;
    [HideInInspector]
    public float maxTrajectoryForce;
    [Space]
    [HideInInspector]
    public float minTrajectoryAcceleration;
    [HideInInspector]
    public float maxTrajectoryAcceleration;
    [HideInInspector]
    public float minTrajectoryAccelerationOffsetTime;
    [HideInInspector]
    public float maxTrajectoryAccelerationOffsetTime;
    [Space]
    [HideInInspector]
    public Vector3 minTrajectoryForceOffset;
    [HideInInspector]
    public Vector3 maxTrajectoryForceOffset;
    /// <summary>
    /// Range for the fraction of thrust removed on failure; 0.25 leaves 75% of mainForceCurrent.
    /// </summary>
    [Tooltip("Min reduction to main force (0 = no reduction)")]
    [Range(0f, 1f)]
    public float minMainForceDamping;
    [Tooltip("Max reduction to main force (0 = no reduction)")]
    [Range(0f, 1f)]
    public float maxMainForceDamping;
    /// <summary>
    /// Seconds range for the single forward jump of the timeline during a failure.
    /// </summary>
    [Space]
    [Tooltip("Min amount of time timeline can skip during play")]
    public float minTimeSkip;
    [Tooltip("Max amount of time timeline can skip during play")]
    public float maxTimeSkip;
    /// <summary>
    /// Value handed to Delay before the timeline skip runs, counted from when onLaunchActive fires.
    /// </summary>
    [Tooltip("Frame when time skip occurs")]
    public int skipFrameBuffer;


    #endregion // Success/Failure

    /// <summary>
    /// Explosion stages fired one after another during a failure; an empty array means no
    /// explosions.
    /// </summary>
    [Space]
    public LaunchExplosion[] launchExplosions = new LaunchExplosion[0];

    /// <summary>
    /// Start pose captured on the first ResetLaunch and restored on every later one; null means not
    /// captured yet.
    /// </summary>
    private Vector3? initialPosition = null;
    private Quaternion? initialRotation = null;
    private Vector3? initialScale = null;
    /// <summary>
    /// Fraction of thrust removed: 0 on success, drawn from the damping range on failure.
    /// </summary>
    private float mainForceDamping = 0f;
    /// <summary>
    /// Calculated for Success and Failure outcomes
    /// </summary>
    private float trajectoryAcceleration;
    /// <summary>
    /// Seconds after launch before torque starts, compared against timeSinceLaunch in FixedUpdate.
    /// </summary>
    private float trajectoryAccelerationTimeOffset;
    private float trajectoryForce;
    /// <summary>
    /// Only the normalized value is used as the torque axis, so its length does not matter.
    /// </summary>
    private Vector3 trajectoryOffset;
    /// <summary>
    /// Ramped values carried across physics ticks; ResetLaunch zeroes both.
    /// </summary>
    private float mainForceCurrent = 0f;
    private float trajectoryForceCurrent = 0f;
    /// <summary>
    /// Set by the play methods and cleared by ResetLaunch; Update and FixedUpdate do nothing while
    /// it is false.
    /// </summary>
    private bool isLaunchActive = false;
    /// <summary>
    /// Cleared when any hidden part finishes hiding, which stops further thrust and torque in
    /// FixedUpdate.
    /// </summary>
    private bool isVehicleActive = false;
    private int frameCount = 0;
    private float timeSinceLaunch = 0f;
    /// <summary>
    /// Explosion timers restarted after each stage; Update advances them every frame and the
    /// failure timeline skip adds to them.
    /// </summary>
    private float timeSinceExplosion = 0f;
    private float explosionOffsetTime = 0f;
    private int framesSinceExplosion = 0;
    /// <summary>
    /// Frame threshold for the current stage, the counterpart of explosionOffsetTime for
    /// frame-based stages.
    /// </summary>
    private int explosionOffsetFames = 0;
    /// <summary>
    /// Index of the next stage to fire: -1 when there are no stages, and equal to the array length
    /// once all have fired.
    /// </summary>
    private int launchExplosionIndex = -1;
    /// <summary>
    /// Vehicle modules found under the vehicle container by ResetLaunch and hidden by stages that
    /// use vehicle parts.
    /// </summary>
    private ModuleView booster;
    private ModuleView connectorBottom;
    private ModuleView upper;
    private ModuleView connectorTop;
    private ModuleView fairing;
    private bool isFailure = false;
    /// <summary>
    /// Binding type from the last play call, used to filter explosion groups.
    /// </summary>
    private CinematicBinding.Type cinematicBindingType = CinematicBinding.Type.None;
    private bool IsMoveTowards { get { return interpolationType == EInterpolationType.MoveTowards; } }

    /// <summary>
    /// Passed to GetExplosionObjects, where a present Controller's setting overrides it.
    /// </summary>
    [Header("Debug")]
    public bool useOptimisedParticles = false;

    /// <summary>
    /// One-shot callback that Update invokes once timeSinceLaunch reaches launchOffsetTime;
    /// PlaySuccess clears it and PlayFailure sets it.
    /// </summary>
    public Action onLaunchActive;

    #region Monobehaviour Functions

    /// <summary>
    /// Runs Validate on each stage when Inspector values change, so none is left without a group.
    /// </summary>
    private void OnValidate()
    {
        if (launchExplosions != null)
        {
            foreach (var obj in launchExplosions)
            {
                obj.Validate();
            }
        }
    }

    /// <summary>
    /// Resetting here caches the start pose and parks the vehicle. When no Controller instance
    /// exists, an AudioListener is added to this object so audio can still be heard.
    /// </summary>
    void Awake() 
    {
        ResetLaunch();

        if (Controller.Instance == null)
        {
            gameObject.AddComponent<AudioListener>();
        }
    }

    /// <summary>
    /// Returns the vehicle to its cached start pose with a frozen kinematic Rigidbody, clears
    /// launch timers, re-arms the explosion chain through ResetExplosions and re-finds the vehicle
    /// modules. It needs rigidbody and sceneController assigned.
    /// </summary>
    public void ResetLaunch()
    {   
        // Cache initial transform
        if (initialPosition == null) { initialPosition = transform.position; }
        if (initialRotation == null) { initialRotation = transform.rotation; }
        if (initialScale == null) { initialScale = transform.localScale; }

        // Reset transform
        transform.position = initialPosition.Value;
        transform.rotation = initialRotation.Value;
        transform.localScale = initialScale.Value;

        // Phys
        mainForceCurrent = 0f;
        trajectoryForceCurrent = 0f;
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        // Kinematic keeps gravity and forces from moving the vehicle until FixedUpdate releases it
        // after launchOffsetTime.
        rigidbody.isKinematic = true;

        // Vars
        isLaunchActive = false;
        frameCount = 0;
        timeSinceLaunch = 0f;
        this.cinematicBindingType = CinematicBinding.Type.None;

        // Vehicle state
        ResetExplosions();
        isVehicleActive = true;

        // Each module goes to the first matching test: later booster, upper and fairing matches
        // replace earlier ones, while connectors fill bottom and then top in
        // GetComponentsInChildren order. The connector fields are only filled while null, so once
        // set they persist across resets, and a third connector is ignored.
        foreach (var moduleView in sceneController.VehicleContainer.GetComponentsInChildren<ModuleView>())
        {
            if (moduleView.HasType(ModuleView.EType.Booster) || moduleView.HasType(ModuleView.EType.Rocket))
            {
                booster = moduleView;
            }
            else if (moduleView.HasType(ModuleView.EType.Upper))
            {
                upper = moduleView;
            }
            else if (moduleView.HasType(ModuleView.EType.Fairing) || moduleView.HasType(ModuleView.EType.Payload))
            {
                fairing = moduleView;
            }
            else if (moduleView.HasType(ModuleView.EType.Connector) && connectorBottom == null)
            {
                connectorBottom = moduleView;
            }
            else if (moduleView.HasType(ModuleView.EType.Connector) && connectorTop == null)
            {
                connectorTop = moduleView;
            }
        }
    }

    /// <summary>
    /// Starts a successful launch with no thrust damping, success trajectory values and no launch
    /// callback; TryDoExplosion checks isFailure, so the explosion chain stays idle.
    /// </summary>
    public void PlaySuccess(CinematicBinding.Type cinematicBindingType = CinematicBinding.Type.None)
    {
        ResetLaunch();
        this.cinematicBindingType = cinematicBindingType;
        isFailure = false;
        isLaunchActive = true;
        mainForceDamping = 0f;

        Trajectory trajectory = successTrajectory;
        {
            // Each value is drawn once per play call and then stays fixed for the whole launch.
            this.trajectoryAcceleration = UnityEngine.Random.Range(trajectory.acceleration.min, trajectory.acceleration.max);
            this.trajectoryAccelerationTimeOffset = UnityEngine.Random.Range(trajectory.accelerationOffsetTime.min, trajectory.accelerationOffsetTime.max);
            this.trajectoryForce = UnityEngine.Random.Range(trajectory.force.min, trajectory.force.max);
            this.trajectoryOffset = new Vector3(UnityEngine.Random.Range(trajectory.forceOffsetMin.x, trajectory.forceOffsetMax.x),
                                                        UnityEngine.Random.Range(trajectory.forceOffsetMin.y, trajectory.forceOffsetMax.y),
                                                        UnityEngine.Random.Range(trajectory.forceOffsetMin.z, trajectory.forceOffsetMax.z));
        }
        onLaunchActive = null;
    }

    /// <summary>
    /// Starts a failed launch with damped thrust and failure trajectory values; isFailure lets the
    /// explosion chain fire, and the callback skips the timeline forward.
    /// </summary>
    public void PlayFailure(CinematicBinding.Type cinematicBindingType = CinematicBinding.Type.None)
    {
        ResetLaunch();
        this.cinematicBindingType = cinematicBindingType;
        isFailure = true;
        isLaunchActive = true;
        mainForceDamping = UnityEngine.Random.Range(minMainForceDamping, maxMainForceDamping);

        Trajectory trajectory = failureTrajectory;
        {
            this.trajectoryAcceleration = UnityEngine.Random.Range(trajectory.acceleration.min, trajectory.acceleration.max);
            this.trajectoryAccelerationTimeOffset = UnityEngine.Random.Range(trajectory.accelerationOffsetTime.min, trajectory.accelerationOffsetTime.max);
            this.trajectoryForce = UnityEngine.Random.Range(trajectory.force.min, trajectory.force.max);
            this.trajectoryOffset = new Vector3(UnityEngine.Random.Range(trajectory.forceOffsetMin.x, trajectory.forceOffsetMax.x),
                                                        UnityEngine.Random.Range(trajectory.forceOffsetMin.y, trajectory.forceOffsetMax.y),
                                                        UnityEngine.Random.Range(trajectory.forceOffsetMin.z, trajectory.forceOffsetMax.z));
        }

        // Update calls this once, when timeSinceLaunch reaches launchOffsetTime, and then clears
        // it.
        onLaunchActive = () => 
        {
            if (isFailure)
            {
                this.Delay(skipFrameBuffer, () => {

                    // Skip timeline forward a random amount
                    if (sceneController.CurrentPlayableDirector)
                    {
                        float timeSkip = UnityEngine.Random.Range(minTimeSkip, maxTimeSkip);
                        // Converts the skip to an approximate frame count, e.g. 0.5 s at a 1/60 s
                        // smoothed frame time gives 30 frames, and adds both to the explosion
                        // timers so stage offsets count the skipped span as elapsed.
                        int framesToSkip = Mathf.RoundToInt(timeSkip / Time.smoothDeltaTime);
                        framesSinceExplosion += framesToSkip;
                        timeSinceExplosion += timeSkip;
                        Debug.Log("SKIP: " + timeSkip);
                        sceneController.CurrentPlayableDirector.time += timeSkip;
                        // Pushes particles into known visible position
                        sceneController.CurrentPlayableDirector.Evaluate();
                    }
                }
                );
            }
        };
    }

    /// <summary>
    /// Restarts the chain at the first stage with freshly drawn offsets and turns off every
    /// explosion object, normal and optimised.
    /// </summary>
    public void ResetExplosions()
    {
        timeSinceExplosion = 0f;
        explosionOffsetTime = 0f;
        framesSinceExplosion = 0;
        explosionOffsetFames = 0;
        this.launchExplosionIndex = -1;

        if (this.launchExplosions.Length != 0)
        {
            this.launchExplosionIndex = 0;
            // Both offsets are drawn whatever offsetType is; TryDoExplosion reads only the one
            // that offsetType selects.
            this.explosionOffsetTime = UnityEngine.Random.Range(this.launchExplosions[this.launchExplosionIndex].minTimeOffset, this.launchExplosions[this.launchExplosionIndex].maxTimeOffset);
            this.explosionOffsetFames = UnityEngine.Random.Range(this.launchExplosions[this.launchExplosionIndex].minFramesOffset, this.launchExplosions[this.launchExplosionIndex].maxFramesOffset);
        }

        // Disable explosions
        foreach (var explosion in launchExplosions)
        {
            // bypassQualitySettings is true so both the normal and the optimised sets are reached
            // whatever the graphics setting is, with None matching every group.
            foreach (var obj in explosion.GetExplosionObjects(CinematicBinding.Type.None, false, true)) { if (obj) { obj.SetActive(false); } }
            foreach (var obj in explosion.GetExplosionObjects(CinematicBinding.Type.None, true, true)) { if (obj) { obj.SetActive(false); } }
        }
    }

    /// <summary>
    /// Fires the current stage once its offset has elapsed, but only on a failure with a valid
    /// index; returns whether it fired.
    /// </summary>
    private bool TryDoExplosion()
    {
        if (isFailure && launchExplosionIndex >= 0 && launchExplosionIndex < launchExplosions.Length)
        {
            // Example: a Frames stage with offset 3 fires on the third Update after the reset,
            // since framesSinceExplosion starts at 0 and Update increments it before this check.
            if (launchExplosions[launchExplosionIndex].IsTimeOffset ? this.timeSinceExplosion >= this.explosionOffsetTime : this.framesSinceExplosion >= this.explosionOffsetFames)
            {
                this.DoExplosion();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fires the stage at launchExplosionIndex: turns on one random matching object, hides vehicle
    /// parts, plays audio, then advances the index and hands the next stage to Delay. The index
    /// must be in range when it is called.
    /// </summary>
    public void DoExplosion()
    {
        Debug.Log("****EXPLOSION***");
        
        LaunchExplosion launchExplosion = launchExplosions[this.launchExplosionIndex];
        if (launchExplosion.hidePreviousExplosion && launchExplosionIndex > 0)
        {
            // The previous stage's objects are chosen with the useOptimisedParticles field, which
            // the Controller setting may override inside GetExplosionObjects.
            foreach (var obj in launchExplosions[launchExplosionIndex - 1].GetExplosionObjects(CinematicBinding.Type.None, useOptimisedParticles)) { if (obj) { obj.SetActive(false); } }
        }

        // One object is picked among all matching groups; if the pick yields null, nothing is
        // turned on.
        GameObject explosionObject = launchExplosion.GetExplosionObjects(cinematicBindingType, useOptimisedParticles).RandomElementOrDefault();
        if (explosionObject) { explosionObject.SetActive(true); }

        // Per-part hiding and whole-vehicle hiding are exclusive; each coroutine started here ends
        // by clearing isVehicleActive.
        if (launchExplosion.useVehicleParts)
        {
            if (launchExplosion.hideBooster && booster) { StartCoroutine(this.HideVehiclePart(booster.gameObject, launchExplosion.hideVehicleDuration)); }
            if (launchExplosion.hideConnectorBottom && connectorBottom) { StartCoroutine(this.HideVehiclePart(connectorBottom.gameObject, launchExplosion.hideVehicleDuration)); }    
            if (launchExplosion.hideUpper && upper) { StartCoroutine(this.HideVehiclePart(upper.gameObject, launchExplosion.hideVehicleDuration)); }
            if (launchExplosion.hideConnectorTop && connectorTop) { StartCoroutine(this.HideVehiclePart(connectorTop.gameObject, launchExplosion.hideVehicleDuration)); }
            if (launchExplosion.hideFairing && fairing) { StartCoroutine(this.HideVehiclePart(fairing.gameObject, launchExplosion.hideVehicleDuration)); }
        }
        else if (launchExplosion.hideVehicle && sceneController.VehicleContainer)
        {
            StartCoroutine(this.HideVehiclePart(sceneController.VehicleContainer.gameObject, launchExplosion.hideVehicleDuration));
        }

        if (launchExplosion.useAudioClip)
        {
            AudioManager.Instance.Play(launchExplosion.audioClipId, sceneController.VehicleContainer);
        }

        // Timers restart so the next stage's offset is measured from this explosion.
        this.timeSinceExplosion = 0f;
        this.framesSinceExplosion = 0;
        this.explosionOffsetTime = 0f;
        this.explosionOffsetFames = 0;
        this.launchExplosionIndex += 1;

        if (this.launchExplosionIndex < this.launchExplosions.Length)
        {
            this.explosionOffsetTime = UnityEngine.Random.Range(this.launchExplosions[this.launchExplosionIndex].minTimeOffset, this.launchExplosions[this.launchExplosionIndex].maxTimeOffset);
            this.explosionOffsetFames = UnityEngine.Random.Range(this.launchExplosions[this.launchExplosionIndex].minFramesOffset, this.launchExplosions[this.launchExplosionIndex].maxFramesOffset);
            // Hands DoExplosion to Delay with the newly drawn time offset, so the chain repeats
            // until the index passes the last stage.
            this.Delay(explosionOffsetTime, DoExplosion);
        }
    }

    /// <summary>
    /// Shrinks the object from unit scale to zero over duration seconds, deactivates it, restores
    /// unit scale so it is full size if activated again, and stops thrust by clearing
    /// isVehicleActive. Example: duration 0.5 at 60 fps adds about 0.033 to t per frame, finishing
    /// in about 30 frames.
    /// </summary>
    IEnumerator HideVehiclePart(GameObject vehicleObject, float duration = 0f)
    {
        if (duration > 0f)
        {
            float t = 0;
            while (t < 1f)
            {
                t += Time.deltaTime / duration;
                vehicleObject.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
                yield return null;
            }
        }

        vehicleObject.SetActive(false);
        vehicleObject.transform.localScale = Vector3.one;
        this.isVehicleActive = false;
    }

    /// <summary>
    /// Applies thrust and steering torque each physics tick while a launch is active and the
    /// vehicle has not been hidden.
    /// </summary>
    void FixedUpdate()
    {
        // Kinematic is switched off here rather than in the play methods, so the vehicle stays
        // fixed until launchOffsetTime has passed.
        if (rigidbody && isLaunchActive && isVehicleActive && timeSinceLaunch >= launchOffsetTime)
        {
            // Enable physics
            rigidbody.isKinematic = false;

            // Main force
            switch (interpolationType)
            {
                case EInterpolationType.MoveTowards:
                    mainForceCurrent = Mathf.MoveTowards(mainForceCurrent, mainForce, Time.fixedDeltaTime * mainForceSpeed);
                    break;

                case EInterpolationType.Lerp:
                    mainForceCurrent = Mathf.Lerp(mainForceCurrent, mainForce, Time.fixedDeltaTime * mainForceAcceleration);
                    break;
            }
            // Thrust acts along the vehicle's local up axis, so torque that tips the vehicle also
            // turns the thrust; damping 0.25 applies 75% of mainForceCurrent.
            rigidbody.AddRelativeForce(Vector3.up * mainForceCurrent * (1f - mainForceDamping));

            // Trajectory
            if (this.timeSinceLaunch >= this.trajectoryAccelerationTimeOffset)
            {
                // Torque ramps by Lerp: with a 0.02 s step and trajectoryAcceleration 2, each tick
                // closes 4% of the gap to trajectoryForce.
                trajectoryForceCurrent = UnityEngine.Mathf.Lerp(trajectoryForceCurrent, trajectoryForce, UnityEngine.Time.fixedDeltaTime * trajectoryAcceleration);
                rigidbody.AddRelativeTorque(trajectoryOffset.normalized * trajectoryForceCurrent);
            }
        }
    }

    /// <summary>
    /// Advances launch and explosion counters once per rendered frame while a launch is active, so
    /// frame-based offsets depend on the frame rate.
    /// </summary>
    void Update()
    {
        if (rigidbody && isLaunchActive)
        {
            // Update vars
            ++frameCount;
            ++framesSinceExplosion;
            timeSinceLaunch += Time.deltaTime;
            timeSinceExplosion += Time.deltaTime;

            // Only the first explosion is triggered here; later ones chain from DoExplosion
            if (launchExplosionIndex == 0) { TryDoExplosion(); }

            // Invoke launch callback once the launch offset time is reached
            if (timeSinceLaunch >= launchOffsetTime && onLaunchActive != null)
            {
                onLaunchActive();
                onLaunchActive = null;
            }
        }
    }

    #endregion // Monobehaviour Functions
}
