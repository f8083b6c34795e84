/*
 * Shows one payload model in a presentation scene and frames it with a Cinemachine target group,
 * depth of field and a light angle. SetPayloadModel hides whatever sits under vehicleParent and
 * picks a model name: the preview override first, then modelName, then the payload id. It gets the
 * ModuleView from the cache or instantiates it from bundles. A callback then applies decals, the
 * swatch, the animator lock and camera framing taken from the model's presentation helper.
 * Instances stay cached by lowercase id until ClearModels destroys them. SkipCurrentBlend,
 * CleanupCameras and ResetBlendModes switch between the main virtual cameras and a skip camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using Valrovel.Gameplay;

namespace Valrovel.View
{
    public class PayloadCompleteScene : SceneController
    {
        [Header("Vehicle Framing")]
        [SerializeField] private Transform vehicleParent = null;
        /// <summary>
        /// Second camera target; SetCameraTargetGroup moves it to a point a given height above
        /// vehicleParent.
        /// </summary>
        [SerializeField] private Transform vehicleParentTop = null;
        /// <summary>
        /// Assigned inside the model-load callback and read by LockPayloadAnimatorState.
        /// </summary>
        [SerializeField] private ModuleView activeModel = null;
        /// <summary>
        /// Overwritten on every LockPayloadAnimatorState call; it is null when there is no active,
        /// enabled model.
        /// </summary>
        [SerializeField] private Animator payloadAnim = null;
        [Header("Cinemachine")]
        [SerializeField] private CinemachineTargetGroup targetGroup = null;
        [SerializeField] private CinemachineBrain brain = null;
        [SerializeField] private CinemachineVirtualCamera[] mainVcams = null;
        [SerializeField] private CinemachineVirtualCamera skipVcam = null;
        [Header("Animation")]
        [SerializeField] private PlayableDirector scenePlayable = null;
        [SerializeField] private GameObject fadeCanvas = null;

        [Header("Camera Effects")]
        [SerializeField] private PostProcessVolume postVolume = null;
        [SerializeField] private AnimationCurve dofApertureCurve = null;
        [SerializeField] private float defaultDOFAperture = 0f;
        /// <summary>
        /// Fetched from postVolume the first time ApplyDOFAperture runs, then reused.
        /// </summary>
        private PostProcessProfile postProfile = null;

        [Header("Light Angle")]
        [SerializeField] private Transform mainLightTransform = null;
        [SerializeField] private AnimationCurve mainLightYAngleCurve = null;
        [SerializeField] private float mainLightDefaultYAngle = 0f;

        /// <summary>
        /// Keyed by lowercase module id; a value may be an instance that has already been
        /// destroyed.
        /// </summary>
        private readonly Dictionary<string, ModuleView> moduleViews = new Dictionary<string, ModuleView>();

        public PlayableDirector GetScenePlayable => scenePlayable;

        // Scene cleanup
        public void ResetBlendModes()
        {
            // Restores the default camera setup: every main virtual camera on and the skip camera
            // off.
            foreach (var cam in mainVcams)
            {
                cam.gameObject.SetActive(true);
            }

            skipVcam.gameObject.SetActive(false);
        }

        // Module Setters
        public void ClearModels()
        {
            // Unity's overloaded bool check skips entries whose instance is already destroyed.
            foreach (var moduleView in moduleViews)
            {
                if (moduleView.Value)
                {
                    UnityEngine.Object.Destroy(moduleView.Value.gameObject);
                }
            }
            // After clearing, RetrieveModuleView instantiates a fresh copy for every id.
            moduleViews.Clear();
        }

        public void CleanupCameras()
        {
            // for skipping
            foreach (var cam in mainVcams)
            {
                cam.gameObject.SetActive(false);
            }

            // turn off skipVCam
            skipVcam.gameObject.SetActive(false);

            // reset brain
            brain.gameObject.SetActive(false);
            // Turning the brain's GameObject off and then on again runs its disable and enable
            // handlers, which is the reset named above.
            brain.gameObject.SetActive(true);

            fadeCanvas.gameObject.SetActive(false);
            // Restores the default two-target group, so a later payload starts from radius 1 on
            // both targets.
            ResetCameraTargetGroup();
        }

        public void SkipCurrentBlend()
        {
            // The timeline is stopped first. Then only skipVcam is left active, and the brain
            // restart makes it the live camera.
            scenePlayable.Stop();

            foreach (var cam in mainVcams)
            {
                cam.gameObject.SetActive(false);
            }

            // turn on skipVCam
            skipVcam.gameObject.SetActive(true);

            // reset brain to blend from input cam
            brain.gameObject.SetActive(false);
            brain.gameObject.SetActive(true);

            fadeCanvas.gameObject.SetActive(false);
        }
        // Model Setter
        public void SetPayloadModel(Data.Payload payload)
        {
            // Hides the previous model before anything new is loaded.
            ClearVehicle();
            if (payload == null || string.IsNullOrEmpty(payload.id))
            {
                // With no payload, no model is loaded. The top target is placed 15 units above
                // vehicleParent and every target radius is set to 1.
                SetCameraTargetGroup(15f, 1f);
                return;
            }

            MapToChildren(vehicleParent, t => t.gameObject.SetActive(false), false);
            vehicleParent.gameObject.SetActive(true);

            // Precedence example: with id "a", modelName "b" and an empty override, "b" is loaded.
            var moduleToLoad = payload.id;
            if (!string.IsNullOrEmpty(payload.modelNamePreviewOverride))
            {
                moduleToLoad = payload.modelNamePreviewOverride;
            }
            else if (!string.IsNullOrEmpty(payload.modelName))
            {
                moduleToLoad = payload.modelName;
            }

            // For a cached id the callback runs at once; otherwise it runs when the bundle
            // delivers the prefab.
            RetrieveModuleView(moduleToLoad, module =>
            {
                module.SetAgencyDecals(agency);
                ViewData.ApplySwatchToPayload(module, payload);
                activeModel = module;
                
                // Has to follow the activeModel assignment, because it reads activeModel.
                LockPayloadAnimatorState();

                var presentationHelper = module.GetComponent<CameraPresentationHelper>();
                // Framing, depth of field and light are only adjusted when the helper has at least
                // one camera target.
                if (presentationHelper != null && presentationHelper.CameraTargets != null && presentationHelper.CameraTargets.Count() > 0)
                {
                    presentationHelper.SetLocalPositionToPresentationPivot();
                    presentationHelper.SetCameraTargetGroup(targetGroup);
                    SetRevealDOFFromMaxRadius(presentationHelper.MaxRadius);
                    SampleLightYAngleFromCurve(presentationHelper.Height);
                }
            });
        }

        private void SetCameraTargetGroup(float height, float radius)
        {
            // adjust colliders positions 
            var topPosition = vehicleParent.position;
            // Example: with vehicleParent at y = 2 and height 15, vehicleParentTop moves to y =
            // 17.
            topPosition.y += height;

            vehicleParentTop.position = topPosition;

            // set the new target group radius already
            for (var i = 0; i < targetGroup.m_Targets.Length; i++)
            {
                targetGroup.m_Targets[i].radius = radius;
            }
        }

        private void ResetCameraTargetGroup()
        {
            // Replaces the whole targets array, discarding any targets added by a presentation
            // helper.
            var newTargets = new List<CinemachineTargetGroup.Target>();
            var bottom = new CinemachineTargetGroup.Target();
            var top = new CinemachineTargetGroup.Target();

            bottom.target = vehicleParent;
            bottom.weight = 1f;
            bottom.radius = 1f;

            top.target = vehicleParentTop;
            top.weight = 1f;
            top.radius = 1f;

            newTargets.Add(bottom);
            newTargets.Add(top);

            targetGroup.m_Targets = newTargets.ToArray();
        }

        private void ClearVehicle()
        {
            MapToChildren(vehicleParent, t => t.gameObject.SetActive(false), false);
            vehicleParent.gameObject.SetActive(true);
        }

        // manages caching (setting SO prefab each time creates destroyed instance) and creation of vehicle models
        private void RetrieveModuleView(string id, Action<ModuleView> callback)
        {
            // A null id is treated as an empty string, so it can still be lowercased and used as a
            // key.
            if (id == null)
            {
                id = string.Empty;
            }
            // Lowercasing makes "Probe" and "probe" share one cached instance.
            var moduleId = id.ToLowerInvariant();
            if (!moduleViews.TryGetValue(moduleId, out var moduleView))
            {
                MonoBehaviourSingleton<Bundles>.instance.GetModule(moduleId, (prefab) =>
                {
                    // The instance is parented under vehicleParent at local origin. Its name is
                    // set to the prefab name so it drops the "(Clone)" suffix Unity adds.
                    moduleView = Instantiate(prefab, vehicleParent);
                    moduleView.transform.localPosition = Vector3.zero;
                    moduleView.name = prefab.name;
                    moduleViews.Add(moduleId, moduleView);
                    callback(moduleView);
                });
            }
            else
            {
                // A cached entry may be destroyed. It is reactivated only if it is still alive,
                // but the callback receives it either way.
                if (moduleView)
                {
                    moduleView.gameObject.SetActive(true);
                }
                callback(moduleView);
            }
        }

        public void LockPayloadAnimatorState()
        {
            // Cleared first so that an animator from a previous model is never kept.
            payloadAnim = null;
            if (activeModel == null || !activeModel.isActiveAndEnabled)
            {
                return;
            }

            payloadAnim = activeModel.GetComponent<Animator>();
            if (payloadAnim == null)
            {
                // Falls back to the first Animator among the model's children.
                payloadAnim = activeModel.GetComponentInChildren<Animator>();
            }
            if (payloadAnim != null)
            {
                payloadAnim.SetBool("Deployed", false);
            }
        }
        // Camera Effects
        public void SetRevealDOFFromMaxRadius(float maxRadius)
        {
            ApplyDOFAperture(SampleDOFApertureFromRadius(maxRadius));
        }

        public float SampleDOFApertureFromRadius(float radius)
        {
            // The curve maps the model's maximum radius to an aperture value.
            return dofApertureCurve.Evaluate(radius);
        }

        public void ApplyDOFAperture(float aperture)
        {
            if (postVolume != null && postProfile == null)
            {
                postProfile = postVolume.profile;
            }

            // Nothing changes unless the profile contains depth-of-field settings. Override both
            // sets the value and marks it as overridden.
            if (postProfile != null && postProfile.TryGetSettings(out DepthOfField dof))
            {
                dof.aperture.Override(aperture);
            }
        }

        // Light Angle
        public void SampleLightYAngleFromCurve(float height)
        {
            // Keeps the light's current x and z euler angles and replaces only y with the curve
            // sample for the model height.
            var angle = mainLightTransform.rotation.eulerAngles;
            angle.y = mainLightYAngleCurve.Evaluate(height);
            mainLightTransform.rotation = Quaternion.Euler(angle);
        }
    }
}
