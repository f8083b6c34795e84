/*
 * Drives the 3D side of the mission gameplay screen: a mission background with optional station
 * and shuttle models, a payload model with its animator and an eased preview camera, full-screen
 * effects, and pooled swoosh effects. Station, shuttle and payload models are loaded through the
 * Bundles singleton on first use and kept in per-id caches, so later missions reactivate them
 * instead of loading again, until the Cleanup methods destroy them. The background coroutine
 * clears payloadsRendered while it loads and sets it again when done, and both camera placement
 * and the payload's deploy animation wait on that flag. Screen-effect and swoosh coroutines run
 * until their effects finish, speeding them up once MissionGameplayScreen.SkipRequested is set.
 */
using DG.Tweening;
using InControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionGameplayScene : SceneController
    {
        #region Variables

        /// <summary>
        /// Static completion flags: SetPayload sets payloadLoadedFlag and the background coroutine
        /// sets backgroundLoadedFlag; this class only ever sets them to true and never clears them.
        /// </summary>
        public static bool payloadLoadedFlag;
        public static bool backgroundLoadedFlag;

        // Background
        [Header("Background Parents")]
        [SerializeField]
        private Transform spaceStationParent;

        [SerializeField]
        private Transform shuttleVehicleParent;

        // Screen Effects
        [Header("Screen Effects")]
        [SerializeField]
        private Camera payloadCamera;

        [SerializeField]
        private Transform screenEffectsParent;

        [SerializeField]
        private Transform evaCameraParent;

        /// <summary>
        /// Searched in order by TryGetScreenEffect; the first entry with a matching EffectType
        /// wins, so later entries of the same type are never returned.
        /// </summary>
        [SerializeField]
        private MissionGameplayScreenEffect[] screenEffects;

        [SerializeField]
        private AudioVolumeGamepadVibrate vibrationController;

        // Swooshes
        [Header("Swooshes")]
        [SerializeField]
        private MissionGameplaySwooshEffect swooshEffectTemplate;

        [SerializeField]
        private Transform swooshEffectsParent;

        [SerializeField]
        private ParticleSystem starfieldParticleSystem;

        /// <summary>
        /// Used both as a screen effect's PlaybackSpeed and as the static swoosh speed multiplier
        /// once a skip is requested; each is reset to 1 when its coroutine ends.
        /// </summary>
        [Header("Skip Speed")]
        [SerializeField]
        private float skipSpeed = 5f;

        [SerializeField]
        private MissionGameplayBackgroundController backgroundController;

        private Dictionary<string, GameObject> planets = new Dictionary<string, GameObject>();
        /// <summary>
        /// Keyed by the asset id each model was loaded with; entries are only hidden between
        /// missions and stay for reuse until CleanupShuttles or CleanupStations destroys them.
        /// </summary>
        private Dictionary<string, GameObject> shuttleCache = new Dictionary<string, GameObject>();
        private Dictionary<string, GameObject> stationCache = new Dictionary<string, GameObject>();

        // Payload
        [Header("Payload Camera Settings")]
        [SerializeField]
        private PayloadCameraSettings.PayloadCameraSettingsData payloadCameraSettings;

        [SerializeField]
        private Transform payloadParent;

        private Animator payloadAnimator;
        private AutoRotate autoRotate;

        /// <summary>
        /// Keyed by the lower-cased model name from SetModuleActive, so names differing only in
        /// case share one instance.
        /// </summary>
        private Dictionary<string, ModuleView> payloadCache = new Dictionary<string, ModuleView>();

        [Header("Render Texture Cameras")]
        [SerializeField]
        private Camera[] cameras;

        /// <summary>
        /// Returns the serialized array itself, not a copy, so changes to its elements affect this
        /// scene.
        /// </summary>
        public Camera[] RenderTextureCameras { get => cameras; }

        /// <summary>
        /// Count of spawned swooshes not yet reported through SwooshComplete; AnimateSwooshEffects
        /// waits for it to reach zero, and both poolers share it.
        /// </summary>
        private int activeSwooshes = 0;

        /// <summary>
        /// The effect last started by PlayScreenEffect; starting another hides this one first, and
        /// StopCurrentScreenEffect acts only on it.
        /// </summary>
        private MissionGameplayScreenEffect currentEffect;

        private MonoBehaviourPooler<SwooshParameters, MissionGameplaySwooshEffect> bonusSwooshEffectsPooler;
        private MonoBehaviourPooler<SwooshParameters, MissionGameplaySwooshEffect> swooshEffectsPooler;

        /// <summary>
        /// Target pose that Update eases payloadCamera towards; seeded from the camera's own pose
        /// in Awake and replaced by SetPayloadCamPositionCo.
        /// </summary>
        private Quaternion payloadCameraRotation;
        private Vector3 payloadCameraPosition;

        /// <summary>
        /// Cleared while CoSetMissionBackgroundElements loads background models and set again when
        /// it finishes; camera placement and the payload deploy animation wait on it.
        /// </summary>
        public bool payloadsRendered;

        /// <summary>
        /// SmoothDamp time in seconds for position; smoothTimeRot is instead a per-second Slerp
        /// rate, so at 60 fps each frame covers about 1/60 of the remaining angle.
        /// </summary>
        private float smoothTimePos = 0.5f;
        private float smoothTimeRot = 1f;
        /// <summary>
        /// Velocity carried between SmoothDamp calls; it must persist across frames for the damping
        /// to stay smooth.
        /// </summary>
        private Vector3 velocityPos = Vector3.zero;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Both poolers share the same template and parent, and each is given a callback that
        /// switches a swoosh's effects off; the template object itself is then hidden.
        /// </summary>
        protected override void PostInitialise()
        {
            swooshEffectsParent.gameObject.SetActive(true);
            swooshEffectsPooler = new MonoBehaviourPooler<SwooshParameters, MissionGameplaySwooshEffect>(
                swooshEffectTemplate, swooshEffectsParent, null, (SwooshParameters args, MissionGameplaySwooshEffect swoosh) =>
                {
                    swoosh.SetEffectsActive(false);
                });
            bonusSwooshEffectsPooler = new MonoBehaviourPooler<SwooshParameters, MissionGameplaySwooshEffect>(
                swooshEffectTemplate, swooshEffectsParent, null, (SwooshParameters args, MissionGameplaySwooshEffect swoosh) =>
                {
                    swoosh.SetEffectsActive(false);
                });

            swooshEffectTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// A null event yields false with a null effect; otherwise the lookup uses the event's
        /// screenEffectType.
        /// </summary>
        public bool TryGetScreenEffect(Data.MissionEvent @event, out MissionGameplayScreenEffect effect)
        {
            effect = null;
            if (@event == null)
                return false;
            return TryGetScreenEffect(@event.screenEffectType, out effect);
        }

        public bool TryGetScreenEffect(Data.MissionEvent.EScreenEffectType type, out MissionGameplayScreenEffect effect)
        {
            effect = null;
            foreach (var screenEffect in screenEffects)
            {
                if (screenEffect.EffectType == type)
                {
                    effect = screenEffect;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every EScreenEffectType whose name contains "EVA", such as EVAConsole and
        /// EVAFix, and picks one uniformly; Random.Range with int bounds excludes the upper one, so
        /// with two candidates the index is 0 or 1. Returns false when no name matches or when no
        /// configured effect has the chosen type.
        /// </summary>
        public bool TryGetEVAScreenEffect(out MissionGameplayScreenEffect effect)
        {
            effect = new MissionGameplayScreenEffect();

            List<Data.MissionEvent.EScreenEffectType> effectTypes = new List<Data.MissionEvent.EScreenEffectType>();

            foreach (Data.MissionEvent.EScreenEffectType effectType in Enum.GetValues(typeof(Data.MissionEvent.EScreenEffectType)).Cast<Data.MissionEvent.EScreenEffectType>())
            {
                if (effectType.ToString().Contains("EVA"))
                {
                    effectTypes.Add(effectType);
                }
            }

            if (effectTypes.Count == 0)
            {
                return false;
            }

            Data.MissionEvent.EScreenEffectType randomType = effectTypes[UnityEngine.Random.Range(0, effectTypes.Count())];

            return TryGetScreenEffect(randomType, out effect);
        }

        /// <summary>
        /// Hides any still-active previous effect, shows the screen-effect root and turns on the
        /// EVA camera only for EVAConsole and EVAFix. It then waits frame by frame until
        /// PlaybackTime reaches EffectDuration minus 0.1 or 5 unscaled seconds pass: a 3-second
        /// effect ends at playback time 2.9. The effect is left visible; StopCurrentScreenEffect
        /// hides it.
        /// </summary>
        public IEnumerator PlayScreenEffect(MissionGameplayScreenEffect effect, Data.MissionEvent @event)
        {
            if (currentEffect != null && currentEffect.gameObject.activeInHierarchy)
            {
                currentEffect.gameObject.SetActive(false);
            }
            currentEffect = effect;

            bool enableEVACamera = effect.EffectType == Data.MissionEvent.EScreenEffectType.EVAConsole ||
                                  effect.EffectType == Data.MissionEvent.EScreenEffectType.EVAFix;

            screenEffectsParent.gameObject.SetActive(true);
            evaCameraParent.gameObject.SetActive(enableEVACamera);
            effect.gameObject.SetActive(true);

            double effectDuration = effect.EffectDuration - 0.1f;

            // Unscaled time keeps the 5-second cap running whatever Time.timeScale is; once a skip
            // is requested playback stays at skipSpeed, so with the default 5 a 3-second effect
            // finishes in about 0.6 s.
            for (float time = 0; effect.PlaybackTime < effectDuration && time < 5f; time += Time.unscaledDeltaTime)
            {
                if (effect == null)
                {
                    break;
                }
                if (MissionGameplayScreen.SkipRequested)
                {
                    effect.PlaybackSpeed = skipSpeed;
                }
                yield return null;
            }
            // Reset so the effect plays at normal speed the next time it is shown.
            effect.PlaybackSpeed = 1f;
        }

        /// <summary>
        /// Does nothing unless the current effect is active in the hierarchy; otherwise stops and
        /// hides it, hides the EVA camera and effect roots, and stops gamepad vibration.
        /// </summary>
        public void StopCurrentScreenEffect()
        {
            if (currentEffect != null && currentEffect.gameObject.activeInHierarchy)
            {
                currentEffect.Stop();
                currentEffect.gameObject.SetActive(false);
                evaCameraParent.gameObject.SetActive(false);
                screenEffectsParent.gameObject.SetActive(false);
                vibrationController.Stop();
            }
        }

        /// <summary>
        /// Uses WasReleased, so this is true on the frame the skip input is let go, not when it is
        /// first pressed.
        /// </summary>
        public bool SkipPressed()
        {
            return actionSet.WasReleased(UIAction.Mission_Gameplay_Skip);
        }

        /// <summary>
        /// Sets an integer animator parameter named lightName; logs an error and does nothing while
        /// SetPayload has not yet assigned a payload animator.
        /// </summary>
        public void SetPayloadLightAnimation(string lightName, int payloadState)
        {
            if (payloadAnimator == null)
            {
                Debug.LogErrorFormat("[Mission Gameplay] Error: payload animator is missing!)");
                return;
            }

            payloadAnimator.SetInteger(lightName, payloadState);
        }

        /// <summary>
        /// Member names are passed to Animator.SetTrigger as strings, so each must match a trigger
        /// parameter in the payload's animator controller exactly; renaming a member breaks that
        /// link.
        /// </summary>
        public enum PayloadAnimationTrigger
        {
            Data1,
            Data2,
            Data3,
            Photo1,
            Photo2,
            Photo3,
            Thrusters1,
            Thrusters2,
            Thrusters3,
            Heatsink,
            Radiation,
            ThrustersPositive,
            Deploy,
            DeployInstant,
            Undeploy,
            UndeployInstant,
        }

        public void SetPayloadAnimationTrigger(PayloadAnimationTrigger animationTrigger)
        {
            if (payloadAnimator == null)
            {
                Debug.LogErrorFormat("[Mission Gameplay] Error: Trying to set trigger {0} but payload animator is missing!)", animationTrigger);
                return;
            }

            payloadAnimator.SetTrigger(animationTrigger.ToString());
        }

        /// <summary>
        /// Unlike the other payload animator setters, a missing animator is ignored here without
        /// logging.
        /// </summary>
        public void SetPayloadAnimationFloat(string id, float value)
        {
            if (payloadAnimator == null)
            {
                return;
            }
            payloadAnimator.SetFloat(id, value);
        }

        /// <summary>
        /// After this, the next background or payload load fetches its models from Bundles again,
        /// since every cache is emptied.
        /// </summary>
        public void CleanupScene()
        {
            CleanupSwooshes();
            CleanupShuttles();
            CleanupStations();
            CleanupPayloads();
        }

        /// <summary>
        /// Effects are switched off on every instance of both poolers before each pooler is
        /// cleared.
        /// </summary>
        public void CleanupSwooshes()
        {
            foreach (MissionGameplaySwooshEffect instance in swooshEffectsPooler.Instances)
            {
                instance.SetEffectsActive(false);
            }
            foreach (MissionGameplaySwooshEffect instance in bonusSwooshEffectsPooler.Instances)
            {
                instance.SetEffectsActive(false);
            }

            swooshEffectsPooler.Clear();
            bonusSwooshEffectsPooler.Clear();
        }

        public void CleanupStations()
        {
            foreach (var instance in stationCache)
            {
                // The Unity object bool check skips entries whose object was already destroyed
                // elsewhere; Destroy itself takes effect at the end of the frame.
                if (instance.Value)
                {
                    Destroy(instance.Value.gameObject);
                }
            }
            stationCache.Clear();
        }

        public void CleanupShuttles()
        {
            foreach (var instance in shuttleCache)
            {
                if (instance.Value)
                {
                    Destroy(instance.Value.gameObject);
                }
            }
            shuttleCache.Clear();
        }

        public void CleanupPayloads()
        {
            foreach (var instance in payloadCache)
            {
                if (instance.Value)
                {
                    Destroy(instance.Value.gameObject);
                }
            }
            payloadCache.Clear();
        }

        /// <summary>
        /// Picks the bonus or normal pooler, clears it, activates pooled swooshes for the given
        /// parameters and spawns each through SpawnSwoosh, which counts it. The coroutine then
        /// waits until each spawned swoosh has called SwooshComplete; if none were spawned the
        /// counter stays at zero and it ends at once. The counter is shared and reset here, so
        /// starting a run on the other pooler mid-way resets this run's count too.
        /// </summary>
        public IEnumerator AnimateSwooshEffects(List<SwooshParameters> swooshes, bool bonusSwooshes = false)
        {
            var pooler = bonusSwooshes ? bonusSwooshEffectsPooler : swooshEffectsPooler;
            activeSwooshes = 0;
            pooler.Clear();
            pooler.SetActive(swooshes);
            pooler.MapActive(SpawnSwoosh);

            while (activeSwooshes > 0)
            {
                if (MissionGameplayScreen.SkipRequested)
                {
                    // swooshModifier is static, so the speed-up applies to every swoosh effect at
                    // once; it is restored to 1 after the wait.
                    MissionGameplaySwooshEffect.swooshModifier = skipSpeed;
                }
                yield return null;
            }

            MissionGameplaySwooshEffect.swooshModifier = 1f;
            yield break;
        }

        /// <summary>
        /// Gives the swoosh a reference back to this scene so it can report completion through
        /// SwooshComplete.
        /// </summary>
        private void SpawnSwoosh(SwooshParameters swooshParameters, MissionGameplaySwooshEffect swooshEffect)
        {
            swooshEffect.Scene = this;
            swooshEffect.SpawnSwoosh(swooshParameters);
            activeSwooshes++;
        }

        /// <summary>
        /// Runs the public completion delegate before lowering the counter, so listeners act while
        /// AnimateSwooshEffects is still waiting.
        /// </summary>
        public void SwooshComplete(SwooshParameters swooshParameters)
        {
            onSwooshEffectComplete(swooshParameters);
            activeSwooshes--;
        }

        public delegate void OnSwooshEffectComplete(SwooshParameters swooshParameters);

        /// <summary>
        /// Starts as an empty lambda so SwooshComplete can invoke it without a null check;
        /// assigning null here would make that call throw.
        /// </summary>
        public OnSwooshEffectComplete onSwooshEffectComplete = (SwooshParameters a) => { };

        public class SwooshParameters
        {
            public Guid guid;
            public Vector2 startPos, endPos;
            public Data.MissionResource resource;
            public MissionGameplayActionResourceElement element;
            public MissionGameplayScreen.ResourceTransition transition;
            public float delay;
            public bool incrementOnComplete = true;
        }

        // Payload preview

        public void SetPayloadCamPosition(bool isSelectionPhase, bool snapToPosition = false)
        {
            // Runs as a coroutine so placement can wait for payloadsRendered; with snapToPosition
            // false the camera is only given a target and Update eases it there.
            StartCoroutine(SetPayloadCamPositionCo(isSelectionPhase, snapToPosition));
        }

        /// <summary>
        /// Waits at least one frame and then until payloadsRendered, refreshes the settings, and
        /// computes the distance at which the bounds' diagonal, times the phase's bounds scaling,
        /// fills the vertical field of view: distance = diagonal × scaling × 0.5 / tan(fov / 2).
        /// With a diagonal of 3, scaling 1 and a 60° field of view that is 1.5 / 0.577 ≈ 2.6.
        /// </summary>
        private IEnumerator SetPayloadCamPositionCo(bool isSelectionPhase, bool snapToPosition)
        {
            yield return null;
            while (!payloadsRendered)
            {
                yield return null;
            }

            DefinePayloadCameraSettings();

            var settings = payloadCameraSettings;

            float boundsScaling;
            Vector3 eulerAngle;
            if (isSelectionPhase)
            {
                boundsScaling = settings.selectionBoundsScaling;
                eulerAngle = settings.selectionEulerAngle;
            }
            else
            {
                boundsScaling = settings.resolutionBoundsScaling;
                eulerAngle = settings.resolutionEulerAngle;
            }

            float distance = (Vector3.Distance(settings.payloadBounds.min, settings.payloadBounds.max) * boundsScaling) * 0.5f / Mathf.Tan(payloadCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);

            // The camera starts on the centre's x and y at world z = -distance, then its offset
            // from the centre is rotated by the phase's Euler angles, so it orbits the centre
            // while the offset keeps its length.
            Vector3 position = new Vector3(settings.payloadBounds.center.x, settings.payloadBounds.center.y, -distance);
            Vector3 direction = position - settings.payloadBounds.center;
            direction = Quaternion.Euler(eulerAngle) * direction;
            position = direction + settings.payloadBounds.center;

            if (isSelectionPhase)
            {
                // Only the world z of the final position is scaled, after the rotation, so this
                // moves the camera along world z rather than along its view direction.
                position.z *= settings.selectionDistanceScaling;
            }
            payloadCameraPosition = position;
            payloadCameraRotation = Quaternion.Euler(eulerAngle);

            // Outside play mode, or when snapping, the camera moves at once; otherwise only the
            // target changes and Update eases towards it.
            if (!Application.isPlaying || snapToPosition)
            {
                payloadCamera.transform.SetPositionAndRotation(payloadCameraPosition, payloadCameraRotation);
            }
        }

        /// <summary>
        /// Prefers a PayloadCameraSettings component in the payload hierarchy and copies its data.
        /// Without one, defaults are restored and the bounds come from the first Collider found, or
        /// else grow from a zero-size box at payloadParent's position to enclose every
        /// MeshRenderer, so that position is always inside. These lookups skip inactive objects, so
        /// payloads hidden by SetPayload are ignored. Either way the auto-rotate axis is passed to
        /// autoRotate when it is set.
        /// </summary>
        private void DefinePayloadCameraSettings()
        {
            var settings = payloadParent.GetComponentInChildren<PayloadCameraSettings>();
            if (settings != null)
            {
                payloadCameraSettings = settings.payloadCameraSettings;
                if (autoRotate != null)
                {
                    autoRotate.SetAxis(payloadCameraSettings.autoRotateAxis);
                }
                return;
            }

            payloadCameraSettings.RestoreDefaults();

            payloadCameraSettings.payloadBounds = new Bounds(payloadParent.position, Vector3.zero);

            var collider = payloadParent.GetComponentInChildren<Collider>();

            if (collider != null)
            {
                var bounds = collider.bounds;
                payloadCameraSettings.payloadBounds.center = bounds.center;
                payloadCameraSettings.payloadBounds.size = bounds.size;
            }
            else
            {
                payloadCameraSettings.payloadBounds = new Bounds(payloadParent.position, Vector3.zero);
                foreach (var meshRenderer in payloadParent.GetComponentsInChildren<MeshRenderer>())
                {
                    payloadCameraSettings.payloadBounds.Encapsulate(meshRenderer.bounds);
                }
            }
            if (autoRotate != null)
            {
                autoRotate.SetAxis(payloadCameraSettings.autoRotateAxis);
            }
        }

        /// <summary>
        /// Also hides the screen-effect and EVA camera roots.
        /// </summary>
        public void SetMissionBackground(string backgroundId)
        {
            backgroundController.SetBackgroundActive(backgroundId);
            screenEffectsParent.gameObject.SetActive(false);
            evaCameraParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Stops any running background load and bumps bgLoadId; bundle callbacks from the stopped
        /// load compare their captured id with bgLoadId and return without instantiating, so a late
        /// model from an earlier call never reaches the cache.
        /// </summary>
        public void SetMissionBackgroundElements(Simulation sim, Mission mission, Vehicle vehicle)
        {
            if (bgCoroutine != null)
            {
                StopCoroutine(bgCoroutine);
            }
            bgLoadId++;
            bgCoroutine = StartCoroutine(CoSetMissionBackgroundElements(sim, mission, vehicle));
        }

        private Coroutine bgCoroutine;
        private int bgLoadId;

        private IEnumerator CoSetMissionBackgroundElements(Simulation sim, Mission mission, Vehicle vehicle)
        {
            // Cleared first so camera placement and the payload deploy animation, which wait on
            // it, hold off until these models are in place.
            payloadsRendered = false;
            int loadId = bgLoadId;

            // Default to spawning stuff in the mission scene.
            Transform stationParent = spaceStationParent;
            bool setShuttle = true;

            bool loading = false;

            // All cached stations and shuttles are hidden; only those needed for this mission are
            // shown again below.
            foreach (var station in stationCache.Values)
            {
                station.SetActive(false);
            }

            foreach (var shuttle in shuttleCache.Values)
            {
                shuttle.SetActive(false);
            }

            if (mission.IsRequestMission && !string.IsNullOrEmpty(mission.template.installationId))
            {
                // The key joins the fixed prefix with the installation's localisation context for
                // the agency type, so one installation can map to different station assets per
                // agency type.
                var installationId = "CinAsset_Station_" + sim.GetInstallation(mission.template.installationId).LocalisationContext(agency.type);
                if (stationCache.ContainsKey(installationId))
                {
                    var station = stationCache[installationId];
                    station.SetActive(true);
                    var stationScript = station.GetComponent<MissionGameplayStation>();
                    // Like the load path below, this checks for a missing booster.
                    if (stationScript != null && vehicle != null && vehicle.booster != null && stationScript.ContainsShuttle(vehicle.booster.missionGameplayShuttleOverride))
                    {
                        stationScript.EnableShuttle(vehicle.booster.missionGameplayShuttleOverride);
                        setShuttle = false;
                    }
                }
                else
                {
                    loading = true;
                    // The loop below yields until this callback clears loading, which it does
                    // before the stale-load check.
                    MonoBehaviourSingleton<Bundles>.instance.GetStation(installationId, (station) =>
                    {
                        loading = false;
                        if (loadId != bgLoadId)
                        {
                            return;
                        }
                        if (station != null)
                        {
                            var stationInstance = Instantiate(station, stationParent);
                            stationInstance.transform.localPosition = Vector3.zero;
                            stationInstance.transform.localRotation = Quaternion.identity;
                            stationInstance.transform.localScale = Vector3.one;
                            SetLayerOnChildren(stationInstance, "PlanetaryBody");
                            stationCache.Add(installationId, stationInstance);

                            var stationScript = stationInstance.GetComponent<MissionGameplayStation>();
                            if (stationScript != null && vehicle != null && vehicle.booster != null && stationScript.ContainsShuttle(vehicle.booster.missionGameplayShuttleOverride))
                            {
                                stationScript.EnableShuttle(vehicle.booster.missionGameplayShuttleOverride);
                                setShuttle = false;
                            }
                        }
                    });

                    while (loading)
                    {
                        yield return null;
                    }
                }
            }
            // Skipped when the station already shows the vehicle's shuttle, so no separate shuttle
            // model is placed.
            if (setShuttle)
            {
                var shuttleParent = shuttleVehicleParent;

                // A shuttle model is placed only for shuttle vehicles whose booster names an
                // override other than empty or "None"; that override is both the cache key and the
                // module id passed to Bundles.
                if (vehicle != null && vehicle.isShuttle && !string.IsNullOrEmpty(vehicle.booster.missionGameplayShuttleOverride) && vehicle.booster.missionGameplayShuttleOverride != "None")
                {
                    var shuttleId = vehicle.booster.missionGameplayShuttleOverride;

                    if (shuttleCache.ContainsKey(shuttleId))
                    {
                        shuttleCache[shuttleId].SetActive(true);
                    }
                    else
                    {
                        loading = true;
                        MonoBehaviourSingleton<Bundles>.instance.GetModule(shuttleId, (shuttle) =>
                        {
                            loading = false;
                            if (loadId != bgLoadId)
                            {
                                return;
                            }
                            if (shuttle != null)
                            {
                                // Decals are applied to the loaded prefab before it is
                                // instantiated.
                                shuttle.SetAgencyDecals(agency);

                                var instance = Instantiate(shuttle, shuttleParent).gameObject;
                                instance.transform.localPosition = Vector3.zero;
                                instance.transform.localRotation = Quaternion.identity;
                                instance.transform.localScale = Vector3.one;
                                SetLayerOnChildren(instance, "PlanetaryBody");
                                shuttleCache.Add(shuttleId, instance);
                            }
                        });

                        while (loading)
                        {
                            yield return null;
                        }
                    }
                }
            }
            // One extra frame passes before the flags are set, giving newly shown objects a frame
            // in the scene.
            yield return null;

            payloadsRendered = true;
            backgroundLoadedFlag = true;
        }

        /// <summary>
        /// Applies the layer to the root and every descendant, inactive ones included.
        /// </summary>
        private void SetLayerOnChildren(GameObject instance, string layerName)
        {
            var layer = LayerMask.NameToLayer(layerName);
            foreach (var transform in instance.GetComponentsInChildren<Transform>(true))
            {
                transform.gameObject.layer = layer;
            }
        }

        /// <summary>
        /// Seeds the target pose with the camera's starting pose so Update leaves the camera still
        /// until a target is computed.
        /// </summary>
        private void Awake()
        {
            Transform t = payloadCamera.transform;
            payloadCameraPosition = t.position;
            payloadCameraRotation = t.rotation;
        }

        /// <summary>
        /// Eases the payload camera towards the target every frame while the inherited active flag
        /// is set, using the damping values above.
        /// </summary>
        private void Update()
        {
            if (payloadCamera != null && active)
            {
                payloadCamera.transform.position = Vector3.SmoothDamp(payloadCamera.transform.position, payloadCameraPosition, ref velocityPos, smoothTimePos);
                payloadCamera.transform.rotation = Quaternion.Slerp(payloadCamera.transform.rotation, payloadCameraRotation, smoothTimeRot * Time.deltaTime);
            }
        }

        /// <summary>
        /// Hides every child of payloadParent, then returns leaving it empty when the payload has
        /// no id. Otherwise the model named modelName, or the payload id when that is empty, is
        /// taken from the cache or loaded. Once ready it gets decals and swatch, its animator comes
        /// from NestedPrefabs, and the camera snaps to the selection pose; after a delay and once
        /// payloadsRendered is set, the animator is rebound, Deploy or DeployInstant fires per
        /// animatePayload, and the camera eases to a refreshed pose. callback and payloadLoadedFlag
        /// run before that delayed step.
        /// </summary>
        public void SetPayload(Data.Payload payload, bool animatePayload, string modelName = "", Action callback = null)
        {
            var payloadId = payload.id;
            MapToChildren(payloadParent, t => t.gameObject.SetActive(false), false);
            payloadParent.gameObject.SetActive(true);

            if (string.IsNullOrEmpty(payloadId))
            {
                return;
            }

            if (string.IsNullOrEmpty(modelName))
            {
                modelName = payloadId;
            }

            SetModuleActive(modelName, payloadParent, animatePayload, (view) =>
            {
                view.SetAgencyDecals(agency);

                ViewData.ApplySwatchToPayload(view, payload);

                payloadAnimator = view.GetComponent<NestedPrefabs>().GetAnimator;
                SetPayloadCamPosition(true, true);

                this.Delay(1, () =>
                {
                    this.DelayWhile(() => !payloadsRendered, () =>
                    {
                        if (payloadAnimator != null)
                        {
                            payloadAnimator.Rebind();
                            if (animatePayload)
                            {
                                SetPayloadAnimationTrigger(PayloadAnimationTrigger.Deploy);
                            }
                            else
                            {
                                SetPayloadAnimationTrigger(PayloadAnimationTrigger.DeployInstant);
                            }
                        }
                        else
                        {
                            Debug.LogWarningFormat("No Animator found on {0}, could not rebind.", view.name);
                        }

                        SetPayloadCamPosition(true);
                    });
                });

                callback?.Invoke();
                payloadLoadedFlag = true;
            });

            // Started on astroController rather than on this component; after 3 seconds the
            // starfield particles pause, child systems included.
            astroController.StartCoroutine(PauseStarfieldParticleSystems());
        }

        private IEnumerator PauseStarfieldParticleSystems()
        {
            yield return new WaitForSeconds(3f);
            starfieldParticleSystem.Pause(true);
        }

        /// <summary>
        /// Lower-cases the id so cache keys ignore case. A cached module is re-enabled and handed
        /// on within this call; otherwise it is fetched from Bundles, instantiated under its
        /// prefab's name, cached, and handed on whenever the load completes.
        /// </summary>
        private void SetModuleActive(string id, Transform parent, bool animatePayload, Action<ModuleView> callback)
        {
            ModuleView payload = null;
            id = id.ToLowerInvariant();
            if (payloadCache.ContainsKey(id))
            {
                payloadCache.TryGetValue(id, out payload);
                payload.gameObject.SetActive(true);
                ActivateDeployedModule(payload, parent, callback);
            }
            else
            {
                MonoBehaviourSingleton<Bundles>.instance.GetModule(id, prefab =>
                {
                    payload = Instantiate(prefab);

                    payload.name = prefab.name;
                    payloadCache.Add(id, payload);
                    ActivateDeployedModule(payload, parent, callback);
                });
            }
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the module's local values, then its
        /// position is zeroed onto the parent's origin. The layer copy runs only when the root's
        /// layer differs from the parent's; if the root already matches, children keep their own
        /// layers.
        /// </summary>
        private void ActivateDeployedModule(ModuleView payload, Transform parent, Action<ModuleView> callback)
        {
            payload.transform.SetParent(parent, false);

            if (payload.gameObject.layer != parent.gameObject.layer)
            {
                payload.gameObject.layer = parent.gameObject.layer;
                MapToChildren(payload.transform, t => t.gameObject.layer = parent.gameObject.layer, true);
            }

            payload.transform.localPosition = Vector3.zero;
            payload.gameObject.SetActive(true);
            callback(payload);
        }

        #endregion Methods

        [Serializable]
        private class MissionBackgrounds
        {
            public string missionId;
            public Transform background;
        }
    }
}
