/*
 * Builds, frames and annotates 3D previews of launch vehicles and single payloads for a browsing
 * screen. SetVehicleModel runs a coroutine that loads the booster, then optionally the upper
 * stage, fairing, supplementaries and connectors, each through a ModuleViewLoader callback; it
 * keeps every part hidden until all have arrived, then shows them, links them and frames the
 * Cinemachine target group from the measured height and radius. SetPayloadModel loads one module,
 * places it through its presentation helper and prepares its Animator, so that ToggleDeployPayload
 * can fire Deploy and Undeploy triggers. Both paths start from ClearVehicle, and the shared
 * vehicleHeight and vehicleRadius fields are read afterwards by the blueprint overlay, the fog
 * setup and Update on every frame. VirtualCameraSettings wraps the framing transposer of one
 * camera, and its Initialise must run before its other methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using Valrovel.View.VehicleHangar;
using Valrovel.Gameplay;

namespace Valrovel.View
{
    public class SpacepediaScene : SceneController
    {
        [HideInInspector]
        public bool viewingModel;

        [Header("Vehicle Framing")]
        [SerializeField] private Transform vehicleParent;
        /// <summary>
        /// Second member of the target group; SetCameraTargetGroup raises it above vehicleParent by
        /// the vehicle height, so the group spans the vehicle from base to top.
        /// </summary>
        [SerializeField] private Transform vehicleParentPeak;
        /// <summary>
        /// A value above zero makes the vehicle reframing tween instead of snapping; zero or less
        /// moves the peak at once.
        /// </summary>
        [SerializeField] private float adjustFramingTimeVehicle;
        [SerializeField] private float adjustFramingTimePayload = 0.5f;
        /// <summary>
        /// Last linear fog range written by SetFog; fogEnd is always twice fogStart.
        /// </summary>
        private float fogStart;
        private float fogEnd;
        
        [Header("Cinemachine")]
        [SerializeField] private CinemachineTargetGroup targetGroup;
        [SerializeField] private CinemachineVirtualCamera payloadCamera;
        [SerializeField] private CinemachineVirtualCamera vehicleCamera;
        [SerializeField] private CinemachineBrain vehicleBrain;
        
        [Header("Blueprint Transition")]
        [SerializeField] private Camera sceneCamera;
        [SerializeField] private BlueprintTransition blueprintTransition;

        [Header("Vehicle Preview")]
        [SerializeField] private SpacepediaPreviewRotator previewRotator;
        [SerializeField] private SpacepediaPreviewRotator.ScreenInputRegion defaultInputRegion;
        [SerializeField] private ModuleView activeModel;
        
        [Header("Animation")]
        [SerializeField] private PlayableDirector scenePlayable;
        [SerializeField] private CinemachineBrain animBrain;
        [SerializeField] private CinemachineVirtualCamera[] mainVcams;
        [SerializeField] private CinemachineVirtualCamera skipVcam;
        [SerializeField] private GameObject fadeCanvas;
        
        [SerializeField] private float vehicleCenteredX = 0.5f;
        [SerializeField] private float vehicleOffsetX = 0.75f;
        
        /// <summary>
        /// Per-camera framing settings; each entry must go through InitialiseVirtualCameras before
        /// zoom or screen-X calls reach its transposer.
        /// </summary>
        public List<VirtualCameraSettings> virtualCameras = new List<VirtualCameraSettings>();

        [SerializeField] private float rotateAmount;

        /// <summary>
        /// Shared measurements of the current model, zeroed by ClearVehicle and read by the
        /// framing, fog, height overlay and Update.
        /// </summary>
        private float vehicleHeight;
        private float vehicleRadius;
        
        public Animator payloadAnimator;
        /// <summary>
        /// Tracks which trigger ToggleDeployPayload fires next; reset to false whenever an animator
        /// is set up or undeployed instantly.
        /// </summary>
        private bool payloadDeployed;
        public SpacepediaPreviewRotator PreviewRotator
        {
            get { return previewRotator; }
        }

        private readonly Dictionary<string, ModuleView> moduleViews = new Dictionary<string, ModuleView>();
        /// <summary>
        /// Supplementary copies instantiated for the current vehicle; DestroySupplementaries
        /// destroys them on the next clear.
        /// </summary>
        private readonly List<ModuleView> tempSuppViews = new List<ModuleView>();
        [HideInInspector] public List<ModuleView> activeRenderers = new List<ModuleView>();

        /// <summary>
        /// Handle of the running vehicle-load coroutine, kept so that a new request can stop the
        /// previous one before it finishes assembling.
        /// </summary>
        private Coroutine modelRoutine;

        /// <summary>
        /// Starts as an empty delegate so UndeployPayloadInstantly can invoke it without a null
        /// check.
        /// </summary>
        public Action onClosePayload = () => { };

        /// <summary>
        /// Hands the rotator a reference to this scene and caches each camera's transposer once the
        /// base initialisation has run.
        /// </summary>
        protected override void PostInitialise()
        {
            base.PostInitialise();
            if (previewRotator != null) previewRotator.Initialise(this);
            InitialiseVirtualCameras();
        }

        public void InitialiseVirtualCameras()
        {
            foreach (var vCam in virtualCameras)
            {
                vCam.Initialise();
            }
        }
        
        /// <summary>
        /// Entries whose objects are already destroyed test false through Unity's object comparison
        /// and are skipped; the dictionary is emptied in every case.
        /// </summary>
        public void ClearModels()
        {
            foreach (KeyValuePair<string,ModuleView> modelPair in moduleViews)
            {
                if (modelPair.Value)
                    Destroy(modelPair.Value.gameObject);
            }
            moduleViews.Clear();
        }

        /// <summary>
        /// Deactivates every intro and skip camera and the fade overlay; turning the animation
        /// brain object off and on in the same call runs its OnDisable and OnEnable.
        /// </summary>
        public void CleanupCameras()
        {
            foreach (CinemachineVirtualCamera mainVcam in mainVcams)
            {
                mainVcam.gameObject.SetActive(false);
            }
            skipVcam.gameObject.SetActive(false);
            animBrain.gameObject.SetActive(false);
            animBrain.gameObject.SetActive(true);
            fadeCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Skips entries destroyed elsewhere, then empties the list so the same views are not
        /// handled twice.
        /// </summary>
        private void DestroySupplementaries()
        {
            foreach (ModuleView view in tempSuppViews)
            {
                if (view == null || view.gameObject == null) continue;
                Destroy(view.gameObject);
            }

            tempSuppViews.Clear();
        }

        /// <summary>
        /// Example: with vehicleParent at y = 2 and height 30, the peak target moves to y = 32, and
        /// every target in the group gets the given radius.
        /// </summary>
        private void SetCameraTargetGroup(float height, float radius, float time)
        {
            var parentPos = vehicleParent.position;
            parentPos.y += height;
            
            if (time > 0)
                vehicleParentPeak.DOMove(parentPos, adjustFramingTimePayload).SetEase(Ease.Linear);
            else
                vehicleParentPeak.position = parentPos;
            
            for (int i = 0; i < targetGroup.m_Targets.Length; i++)
            {
                targetGroup.m_Targets[i].radius = radius;
            }
        }

        /// <summary>
        /// Rebuilds the group as exactly two targets, the base and the peak, with weight 1 and
        /// radius 1, discarding any targets set earlier, for example by a payload's presentation
        /// helper.
        /// </summary>
        private void ResetCameraTargetGroup()
        {
            var newTargets = new List<CinemachineTargetGroup.Target>();
            CinemachineTargetGroup.Target parentTarget = new CinemachineTargetGroup.Target();
            CinemachineTargetGroup.Target parentTargetPeak = new CinemachineTargetGroup.Target();
            
            parentTarget.target = vehicleParent;
            parentTarget.weight = 1f;
            parentTarget.radius = 1f;
            
            parentTargetPeak.target = vehicleParentPeak;
            parentTargetPeak.weight = 1f;
            parentTargetPeak.radius = 1f;
            
            newTargets.Add(parentTarget);
            newTargets.Add(parentTargetPeak);
            targetGroup.m_Targets = newTargets.ToArray();
        }

        /// <summary>
        /// The Cinemachine brain follows the live camera with the higher priority, so setting 1
        /// against 0 picks either the payload or the vehicle camera.
        /// </summary>
        private void SetCinemachineCameraPriority(bool prioritisePayload)
        {
            if (prioritisePayload)
            {
                payloadCamera.Priority = 1;
                vehicleCamera.Priority = 0;
            }
            else
            {
                payloadCamera.Priority = 0;
                vehicleCamera.Priority = 1;
            }
        }

        /// <summary>
        /// Set the vehicle scene to be empty for payload viewing
        /// </summary>
        public void ClearVehicle()
        {
            // Fires the instant undeploy on the animator kept from the previous payload, so a
            // deployed payload is closed before the scene is emptied.
            if (payloadAnimator)
            {
                UndeployPayloadInstantly();
            }
            activeRenderers.Clear();
            // The false argument is passed straight to MapToChildren, and every child of
            // vehicleParent is hidden; the parent itself is then switched back on so that new
            // modules loaded under it can show.
            MapToChildren(vehicleParent, t => t.gameObject.SetActive(false), false);
            vehicleParent.gameObject.SetActive(true);
            DestroySupplementaries();
            vehicleRadius = 0f;
            vehicleHeight = 0f;
            ResetCameraTargetGroup();
            previewRotator.ResetRotation();
            
            ModuleViewLoader.Unload();
        }
        
        /// <summary>
        /// Stops any load still running before starting a new one, so only one coroutine assembles
        /// parts under vehicleParent at a time.
        /// </summary>
        public void SetVehicleModel(string boosterId, string upperId, Data.Payload payload, SpacepediaPreviewRotator.ScreenInputRegion inputRegion = null, string fairingId = null, string supplementaryId = null, int supplementaryCount = 0)
        {
            CancelLoadRoutine();
            modelRoutine = StartCoroutine(CoSetVehicleModel(boosterId, upperId, payload, inputRegion, fairingId, supplementaryId, supplementaryCount));
        }

        public void CancelLoadRoutine()
        {
            if (modelRoutine != null) StopCoroutine(modelRoutine);
        }
        
        private IEnumerator CoSetVehicleModel(string boosterId, string upperId, Data.Payload payload, SpacepediaPreviewRotator.ScreenInputRegion inputRegion = null, string fairingId = null, string supplementaryId = null, int supplementaryCount = 0)
        {
            // A null region falls back to the inspector default.
            previewRotator.SetInputRegion(inputRegion == null ? defaultInputRegion : inputRegion);
            ClearVehicle();
            SetCinemachineCameraPriority(false);
            ResetZoomForAllCameras();
            MapToChildren(vehicleParent, t => t.gameObject.SetActive(false), false);
            vehicleParent.gameObject.SetActive(true);
            
            // Every part loaded below is recorded here and kept inactive until the whole assembly
            // is present, so no half-built vehicle shows.
            List<GameObject> loadedObjects = new List<GameObject>();

            ModuleView booster = null;
            // Each load sets this flag, waits in a yield loop until the callback clears it, and
            // only then starts the next load; a callback that runs at once skips the wait.
            bool loading = true;
            ModuleViewLoader.Get(boosterId, vehicleParent, mod =>
            {
                if (mod)
                {
                    booster = mod;
                    
                    void FixPos(Component module)
                    {
                        if (module == null) return;
                        loadedObjects.Add(module.gameObject);
                        module.gameObject.SetActive(false);
                    }
                    FixPos(booster);
                    
                    booster.HideDecals();
                }
                
                loading = false;
            });
            while (loading) yield return null;
            // If the booster failed to load, the coroutine stops and leaves the scene in the state
            // ClearVehicle left it.
            if (!booster) yield break;
            
            // LOOK FOR DATA ON BOOSTER POSITION OFFSET
            var offset = booster.GetComponent<CustomPivot>();
            if (offset)
                booster.transform.localPosition = offset.GetPositionOffset();
            
            vehicleHeight = booster.Height;
            // These booster-only measurements are final when there is no upper stage; otherwise
            // the height is measured again once the fairing is in place.
            vehicleRadius = Mathf.Max(booster.bottom.radius, booster.top.radius);
            
            // UPPER STAGE
            if (!string.IsNullOrEmpty(upperId))
            {
                ModuleView upper = null;
                loading = true;
                ModuleViewLoader.Get(upperId, vehicleParent, m =>
                {
                    if (m)
                    {
                        upper = m;
                        
                        void FixPos(Component module)
                        {
                            if (module == null) return;
                            loadedObjects.Add(module.gameObject);
                            module.gameObject.SetActive(false);
                        }
                        FixPos(upper);
                        
                        upper.HideDecals();
                    }
                    
                    loading = false;
                });
                while (loading) yield return null;

                loading = true;
                ModuleView fair = null;
                // The fairing id comes from the explicit argument, else from the payload's
                // fairing, else "fairing_default".
                ModuleViewLoader.Get(!string.IsNullOrEmpty(fairingId) ? fairingId : payload != null ? payload.fairing : "fairing_default",
                    vehicleParent, f =>
                    {
                        if (f)
                        {
                            fair = f;
                            
                            void FixPos(Component module)
                            {
                                if (module == null) return;
                                loadedObjects.Add(module.gameObject);
                                module.gameObject.SetActive(false);
                            }
                            FixPos(fair);
                            
                            fair.HideDecals();
                        }

                        loading = false;
                    });
                while (loading) yield return null;

                ModuleView[] suppArray = null;
                // Supplementaries load only with a non-empty id and a positive count, and each one
                // is added to tempSuppViews so the next ClearVehicle destroys it.
                if (!string.IsNullOrEmpty(supplementaryId) && supplementaryCount > 0)
                {
                    loading = true;
                    RetrieveSupplementaryModuleViews(supplementaryId, supplementaryCount, arr =>
                    {
                        if (arr != null)
                        {
                            suppArray = arr;
                            foreach (var s in suppArray)
                            {
                                void FixPos(Component module)
                                {
                                    if (module == null) return;
                                    loadedObjects.Add(module.gameObject);
                                    module.gameObject.SetActive(false);
                                }
                                FixPos(s);
                                
                                s.HideDecals();
                                
                                tempSuppViews.Add(s);
                            }
                        }
                        loading = false;
                    });
                    while (loading) yield return null;
                }

                loading = true;
                ModuleView conn = null;
                // Finds the connector between the booster and the upper stage; the loader call
                // after it creates the result under the "_ConnectorBottom" name, and
                // RefreshConnections receives it as the booster-side connector.
                VehicleUtility.GetConnector(booster, upper, c =>
                {
                    conn = c;
                    
                    void FixPos(Component module)
                    {
                        if (module == null) return;
                        loadedObjects.Add(module.gameObject);
                        module.gameObject.SetActive(false);
                    }
                    FixPos(conn);
                    
                    loading = false;
                });
                while (loading) yield return null;

                var boosterConn = ModuleViewLoader.Get(conn, vehicleParent, "_ConnectorBottom");

                loading = true;
                // Cleared so this second lookup, between the upper stage and the fairing, starts
                // without the booster connector.
                conn = null;
                VehicleUtility.GetConnector(upper, fair, c =>
                {
                    conn = c;
                    
                    void FixPos(Component module)
                    {
                        if (module == null) return;
                        loadedObjects.Add(module.gameObject);
                        module.gameObject.SetActive(false);
                    }
                    FixPos(conn);
                    
                    loading = false;
                });
                while (loading) yield return null;

                var upperConn = ModuleViewLoader.Get(conn, vehicleParent, "_ConnectorTop");

                // Every part is shown in one pass, before RefreshConnections links the booster,
                // upper, fairing, connectors and supplementaries.
                foreach (var obj in loadedObjects)
                {
                    obj.SetActive(true);
                }
                VehicleUtility.RefreshConnections(booster, upper, fair, boosterConn, upperConn, suppArray);
                
                try
                {
                    // World-space height from the booster's bottom marker to the fairing's top
                    // marker; if the fairing or a marker is missing, the access throws, the error
                    // is logged, and both measurements drop to zero.
                    vehicleHeight = Vector3.Distance(booster.bottom.transform.position, fair.top.transform.position);   
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    vehicleRadius = 0f;
                    vehicleHeight = 0f;
                }
            }
            // NO UPPER/PAYLOAD
            else
            {
                foreach (var obj in loadedObjects)
                {
                    obj.SetActive(true);
                }
                // Without an upper stage only the booster is shown, and it is turned by its own
                // VehicleRotator when it has one.
                var rotateScript = booster.GetComponent<VehicleRotator>();
                if (rotateScript != null)
                    rotateScript.RotateObject();
            }
            
            blueprintTransition.SetGridRotation(BlueprintTransition.GridRotation.Vehicle);
            
            // Runs after the measurements are final, so the overlay and the framing both use the
            // assembled height.
            UpdateVehicleHeight();
            SetCameraTargetGroup(vehicleHeight, vehicleRadius, adjustFramingTimeVehicle);
        }
        
        /// <summary>
        /// Unlike the vehicle path, this starts a single callback-driven load with no coroutine, so
        /// the grid rotation below is set before the module may have arrived.
        /// </summary>
        public void SetPayloadModel(string payloadId, SpacepediaPreviewRotator.ScreenInputRegion inputRegion = null)
        {
            previewRotator.SetInputRegion(inputRegion == null ? defaultInputRegion : inputRegion);
            ClearVehicle();
            
            SetCinemachineCameraPriority(true);
            ResetZoomForAllCameras();
            
            // With no id the view is framed for a height of 20 and radius 1, and nothing is
            // loaded.
            if (string.IsNullOrEmpty(payloadId))
            {
                print("PAYLOAD STRING NULL");
                vehicleHeight = 20f;
                SetCameraTargetGroup(20f, 1f, adjustFramingTimePayload);
                return;
            }
            
            // Set everything to off in vehicle parent for this view
            MapToChildren(vehicleParent, t => t.gameObject.SetActive(false), false);
            vehicleParent.gameObject.SetActive(true);
            
            ModuleViewLoader.Get(payloadId, vehicleParent, module =>
            {
                if (!module) return;
                module.HideDecals();
                
                var presentationHelper = module.GetComponent<CameraPresentationHelper>();
                // The helper supplies the pivot, size and camera targets only when it lists at
                // least one target; otherwise the height and radius stay at the zero values from
                // ClearVehicle.
                if (presentationHelper != null && presentationHelper.CameraTargets != null && presentationHelper.CameraTargets.Count() != 0)
                {
                    // Reset Position to anchored Pivot
                    presentationHelper.SetLocalPositionToPresentationPivot();
                    
                    var rotateScript = module.GetComponent<VehicleRotator>();
                    if (rotateScript != null)
                        rotateScript.RotateObject();
                    
                    vehicleRadius = presentationHelper.MaxRadius;
                    vehicleHeight = presentationHelper.Height;
                    presentationHelper.SetCameraTargetGroup(targetGroup, 0f);
                }
                
                // Setup Animator for Payloads
                var payloadAnimator = module.GetComponent<Animator>();
                if (payloadAnimator == null)
                {
                    payloadAnimator = module.GetComponentInChildren<Animator>();
                }

                if (payloadAnimator != null)
                {
                    payloadAnimator.enabled = false;
                }

                activeModel = module;
                SetupActivePayloadAnimator();
                
                SetFog(true);
                // The payload uses a scale reference of 30 for its height overlay, against the
                // default of 150 used for vehicles.
                UpdateVehicleHeight(30f);
            });
            
            blueprintTransition.SetGridRotation(BlueprintTransition.GridRotation.Payload);
        }
        
        /// <summary>
        /// Each camera clamps its own result, so the same zoom amount can stop at a different size
        /// on each camera.
        /// </summary>
        public void ZoomAllCameras(float zoomAmount)
        {
            foreach (var vCam in virtualCameras)
            {
                vCam.SetCameraFraming(zoomAmount);
            }
        }

        public void ResetZoomForAllCameras()
        {
            foreach (var vCam in virtualCameras)
            {
                vCam.ResetCameraFramingSize();
            }
        }

        /// <summary>
        /// Loads one prefab under vehicleParent, instantiates count copies beside it, hides the
        /// loaded original and returns exactly count copies; a failed load returns null, so the
        /// caller leaves suppArray null.
        /// </summary>
        private void RetrieveSupplementaryModuleViews(string id, int count, System.Action<ModuleView[]> callback)
        {
            if (count == 0)
            {
                callback(null);
            }
            
            var lowerId = id.ToLowerInvariant();
            List<ModuleView> suppViews = new List<ModuleView>();
            ModuleViewLoader.Get(lowerId, vehicleParent, suppPrefab =>
            {
                if (!suppPrefab)
                {
                    callback(null);
                    return;
                }

                for (var i = 0; i < count; i++)
                {
                    suppViews.Add(Instantiate(suppPrefab, vehicleParent));
                }

                suppPrefab.gameObject.SetActive(false);

                callback(suppViews.Take(count).ToArray());
            });
        }

        /// <summary>
        /// Example: the camera is 10 units from the parent on the ground plane and the radius is 3;
        /// a payload gives fogStart 10 + 3 × 2 = 16 and fogEnd 32, while a vehicle uses a factor of
        /// 50.
        /// </summary>
        private void SetFog(bool payload)
        {
            float scale;
            if (payload)
                scale = 2f;
            else
                scale = 50f;
            
            var camPos = vehicleBrain.CurrentCameraState.FinalPosition;
            var parentPos = vehicleParent.position;
            // Both heights are flattened to zero so the distance is measured on the horizontal
            // plane only.
            camPos.y = parentPos.y = 0f;

            float distanceToVehicleRadius = Vector3.Distance(camPos, parentPos);
            float vehicleRadiusTemp = distanceToVehicleRadius + vehicleRadius * scale;
            RenderSettings.fogMode = FogMode.Linear;
            fogStart = vehicleRadiusTemp;
            fogEnd = fogStart * 2f;
            RenderSettings.fogStartDistance = fogStart;
            RenderSettings.fogEndDistance = fogEnd;
        }
        
        private void SetupActivePayloadAnimator()
        {
            // An inactive or missing model leaves the previous animator and deploy state
            // untouched.
            if (activeModel == null || !activeModel.isActiveAndEnabled) return;
                    
            payloadAnimator = activeModel.GetComponent<Animator>();
            if (payloadAnimator == null)
            {
                payloadAnimator = activeModel.GetComponentInChildren<Animator>();
            }
                    
                    
            if (payloadAnimator != null)
            {
                payloadAnimator.enabled = true;
                payloadDeployed = false;
            }
        }
        
        /// <summary>
        /// Each call flips between the "Deploy" and "Undeploy" triggers and invokes the matching
        /// callback; with no animator it does nothing and invokes no callback.
        /// </summary>
        public void ToggleDeployPayload(Action onDeployed = null, Action onUndeployed = null)
        {
            if (payloadAnimator != null)
            {
                if (!payloadDeployed)
                {
                    payloadAnimator.SetTrigger("Deploy");
                    payloadDeployed = true;
                    onDeployed?.Invoke();
                }
                else
                {
                    payloadAnimator.SetTrigger("Undeploy");
                    payloadDeployed = false;
                    onUndeployed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Also on the component's context menu for editor use; onClosePayload runs only when an
        /// animator is present.
        /// </summary>
        [ContextMenu("Undeploy Payload Instant")]
        public void UndeployPayloadInstantly()
        {
            if (payloadAnimator != null)
            {
                payloadAnimator.SetTrigger("UndeployInstant");
                payloadDeployed = false;
                onClosePayload();
            }
        }

        /// <summary>
        /// Turning the background on also redraws the height overlay with the vehicle scale
        /// reference of 150; turning it off leaves the overlay as it was.
        /// </summary>
        public void SetBlueprintBackground(bool isOn, bool instant = false)
        {
            if (isOn)
            {
                blueprintTransition.TransitionIn(sceneCamera, 0f, instant);
                UpdateVehicleHeight(150f);
            }
            else
            {
                blueprintTransition.TransitionOut(instant);
            }
        }

        /// <summary>
        /// Avoids restarting the transition when it is already showing; otherwise it turns the
        /// background on instantly.
        /// </summary>
        public void SetBlueprintBackgroundIfNotOn()
        {
            if (blueprintTransition.IsOn)
                return;
            
            SetBlueprintBackground(true, true);
        }

        /// <summary>
        /// Passes the overlay the current height and radius plus the camera's horizontal distance
        /// to the vehicle, measured the same way as in SetFog.
        /// </summary>
        public void UpdateVehicleHeight(float scaleReference = 150f)
        {            
            var camPos = vehicleBrain.CurrentCameraState.FinalPosition;
            var parentPos = vehicleParent.position;
            camPos.y = parentPos.y = 0f;
            
            float distanceToVehicleRadius = Vector3.Distance(camPos, parentPos);
            blueprintTransition.SetScaleReference(scaleReference);
            blueprintTransition.ShowVehicleHeight(vehicleHeight, distanceToVehicleRadius, vehicleRadius);
        }

        public void SetAllCamerasScreenX(SpacepediaScreen.Mode targetMode)
        {
            foreach (var vCam in virtualCameras)
            {
                vCam.SetCameraXPosition(targetMode);
            }
        }

        /// <summary>
        /// Runs only while the scene is active; every frame the blueprint fog is set to the
        /// horizontal camera distance plus four times the radius, for example 10 + 3 × 4 = 22.
        /// </summary>
        private void Update()
        {
            if (!active) return;
            var camPos = vehicleBrain.CurrentCameraState.FinalPosition;
            var parentPos = vehicleParent.position;
            camPos.y = parentPos.y = 0f;
            
            float distanceToVehicleRadius = Vector3.Distance(camPos, parentPos);
            blueprintTransition.SetFog(distanceToVehicleRadius + vehicleRadius * 4);
        }
    }

    /// <summary>
    /// Serialised so that each entry in the scene's virtualCameras list can be edited in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class VirtualCameraSettings
    {
        public CinemachineVirtualCamera vCamera;
        
        private CinemachineFramingTransposer transposer;

        private SpacepediaScreen.Mode currentMode;
        
        [Header("Screen X Position")]
        [SerializeField] private float screenXDefault;
        [SerializeField] private float screenXRight;
        [SerializeField] private float screenXCentered;
        
        [Header("Framing Options")]
        [SerializeField] private float defaultFramingSize = 0.8f;
        [SerializeField] private float minFramingSize = 0.4f;
        [SerializeField] private float maxFramingSize = 1f;
        
        private bool initialised;
        
        /// <summary>
        /// Caches the framing transposer of vCamera; if the camera has no such body, the field
        /// stays null and the zoom and screen-X methods then throw.
        /// </summary>
        public void Initialise()
        {
            transposer = vCamera.GetComponent<CinemachineVirtualCamera>()
                .GetCinemachineComponent<CinemachineFramingTransposer>();
            initialised = true;
        }

        /// <summary>
        /// BrowseArticles uses the default X, ReadArticle uses the right-hand X and Viewing uses
        /// the centred X; any other mode keeps the default.
        /// </summary>
        public void SetCameraXPosition(SpacepediaScreen.Mode targetMode)
        {
            currentMode = targetMode;
            float targetX = screenXDefault;
            
            switch (currentMode)
            {
                case SpacepediaScreen.Mode.BrowseArticles:
                    targetX = screenXDefault;
                    break;
                
                case SpacepediaScreen.Mode.ReadArticle:
                    targetX = screenXRight;
                    break;
                
                case SpacepediaScreen.Mode.Viewing:
                    targetX = screenXCentered;
                    break;
            }

            transposer.m_ScreenX = targetX;
        }

        /// <summary>
        /// Adds the zoom to the current size and clamps it: 0.8 + 0.3 becomes 1.0 at the default
        /// maximum, and 0.8 − 0.5 becomes 0.4 at the minimum.
        /// </summary>
        public void SetCameraFraming(float zoomAmount)
        {
            float size = transposer.m_GroupFramingSize;
            size = Mathf.Clamp(size + zoomAmount, minFramingSize, maxFramingSize);
            transposer.m_GroupFramingSize = size;
        }

        /// <summary>
        /// Called at the start of every vehicle or payload load, so zoom never carries over between
        /// models.
        /// </summary>
        public void ResetCameraFramingSize()
        {
            transposer.m_GroupFramingSize = defaultFramingSize;
        }
    }
}
