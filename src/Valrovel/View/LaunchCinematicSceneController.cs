/*
 * Prepares and runs the launch cinematic. Setup resets the vehicle container, hides environment
 * particles and objects, clears the remembered launchpad, resets vehicle physics and the fade,
 * then runs the base setup and picks cameras and the overlay from the binding type. Play runs the
 * base cinematic and, once IsLoading turns false, hides the environment again, starts failure or
 * success physics by binding, arms the liftoff audio and, after a further Delay call, records
 * whichever launchpad is active. The intro and outro end-camera methods both toggle
 * currentIntroCamera, which only SetupIntroCinematicVCAMForLaunchpad assigns, so an intro setup
 * has to run before either of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valrovel.Model.LaunchConditions;
using Valrovel.View.Cinematics;
using Cinemachine;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Valrovel.View {
    /// <summary>
    /// Our launch cinematic may change depending on the payloads or the launch site?
    /// </summary>
    public class LaunchCinematicSceneController : CinematicSceneController {
        
        [Header("Launch Objects")]
        [SerializeField] Transform subjectParent = null;
        /// <summary>
        /// Reset in every Setup and told to play failure or success from Play.
        /// </summary>
        [SerializeField] LaunchVehiclePhysics launchVehiclePhysics = null;
        /// <summary>
        /// Shown only for intro bindings; Setup gives it the vehicle name and the current turn's
        /// formatted date.
        /// </summary>
        [SerializeField] LaunchCinematicOverlay overlay = null;

        [Header("Cameras")]
        [SerializeField] Camera defaultCamera = null;
        [SerializeField] Camera countdownCamera = null;
        [Header("Countdown Camera")]
        [SerializeField] CinemachineVirtualCamera vcamCountdown = null;

        [Header("Intro Cameras")]
        [SerializeField] CinemachineVirtualCamera vcamIdleIntroSmallLaunchpad = null;
        [SerializeField] CinemachineVirtualCamera vcamIdleIntroMediumLaunchpad = null;
        [SerializeField] CinemachineVirtualCamera vcamIdleIntroLargeLaunchpad = null;

        [Header("Current Outro Cameras")]
        [SerializeField] CinemachineVirtualCamera vcamIdleOutro = null;

        [Header("Particles & Launchpad")]
        [SerializeField] ParticleSystem[] environmentParticles = null;
        /// <summary>
        /// Slots may be null; Setup and Play skip null entries when hiding these.
        /// </summary>
        [SerializeField] GameObject[] environmentObjects = null;
        /// <summary>
        /// Scanned in order by TryAssignActiveLaunchpad; the entries are read without a null check,
        /// so each slot has to be assigned.
        /// </summary>
        [SerializeField] GameObject[] launchpads = null;
        
        [Header("Audio")]
        [SerializeField] LaunchLiftoffAudioTrigger audioTrigger = null;
        
        [Header("Other")]
        [SerializeField] Image fade = null;

        public float shortSkipTimeElapsed = 0f;

        /// <summary>
        /// Set by SetupIntroCinematicVCAMForLaunchpad; stays null until that has run once.
        /// </summary>
        private CinemachineVirtualCamera currentIntroCamera = null;

        // NOTE: It's easier to setup the debug bundles prefab in the unity scene and remember the settings than in-editor
        //  keep bundlesPrefab private so it continues to be serialized and enabled/disabled in the editor, otherwise it is by default disabled if public
        [SerializeField]
        private Bundles bundlesPrefab = null;

        [Header("Debug")]
        [SerializeField] private bool useDebugVehicle = true;
        /// <summary>
        /// The Popup attribute is given the name of GetPayloadIds, which reads its ids from
        /// DataUtility.
        /// </summary>
        [Popup(nameof(GetPayloadIds))][SerializeField] private string debugPayloadId = null;
        [SerializeField] private VehicleUtility.VehicleBuilder debugVehicleBuilder = null;

        [SerializeField] private LaunchConditions.State launchConditions = default;
        /// <summary>
        /// DisabledIf is pointed at IsLaunchTimeDisabled, which is true when launchConditions is
        /// Bad or Terrible.
        /// </summary>
        [DisabledIf(nameof(IsLaunchTimeDisabled))][SerializeField] private ELaunchTime launchTime = default;
        public enum ELaunchTime { Dawn, Day, Night }

        private readonly List<Light> disabledLights = new List<Light>();
        private bool IsLaunchTimeDisabled => launchConditions == LaunchConditions.State.Bad ||
                                             launchConditions == LaunchConditions.State.Terrible;

        /// <summary>
        /// Exposes subjectParent, whose child vehicles Setup hides on every run.
        /// </summary>
        public Transform VehicleContainer => subjectParent;
        
        private IEnumerable<string> GetPayloadIds() => DataUtility.GetPayloadIds();
        public LaunchCinematicOverlay Overlay => overlay;
        
        bool bundlesReady = false;

        /// <summary>
        /// Cleared in each Setup and filled by TryAssignActiveLaunchpad after Play finishes
        /// loading; EnsureLaunchpadEnabled does nothing while it is null.
        /// </summary>
        private GameObject activeLaunchpad = null;
        private Light[] lightCache = null;

        IEnumerator Start() {
            yield break;
        }

        public override void Setup(CinematicData cinematicData, CinematicBinding.Type cinematicBindingType, 
            bool forceDeployPlayloads = false) {
            // Puts the container back at its parent's origin with no rotation and unit scale
            // before each cinematic.
            subjectParent.localPosition = Vector3.zero;
            subjectParent.localRotation = Quaternion.identity;
            subjectParent.localScale = Vector3.one;
            subjectParent.gameObject.SetActive(true);

            // MapToChildren is handed a lambda that deactivates each vehicle it receives, so the
            // base setup starts with those vehicles hidden.
            MapToChildren(subjectParent, vehicle => vehicle.gameObject.SetActive(false));
            
            // Environment particles and objects start hidden for every cinematic; Play hides them
            // again after loading.
            foreach (var particle in environmentParticles) {
                if (particle != null) {
                    particle.gameObject.SetActive(false);
                }
            }
            
            foreach (var launchevents in environmentObjects) {
                if (launchevents != null) {
                    launchevents.SetActive(false);
                }
            }
            
             // Forgotten here and chosen again once Play has finished loading.
             activeLaunchpad = null;
            
            launchVehiclePhysics.ResetLaunch();

            ResetFade();
            
            // Runs after all the local resets; the camera and overlay steps below run after it.
            base.Setup(cinematicData, cinematicBindingType, forceDeployPlayloads);

            // Starts from the default camera with the countdown vcam off; the intro and outro
            // branches then choose the end camera.
            ActivateDefaultCamera();
            
            // Only the three Earth_Launch_Intro sizes count as intro; Earth_Launch_Outro, for
            // example, gives false and hides the overlay.
            bool isIntro = cinematicBindingType == CinematicBinding.Type.Earth_Launch_Intro_Small ||
                cinematicBindingType == CinematicBinding.Type.Earth_Launch_Intro_Medium ||
                cinematicBindingType == CinematicBinding.Type.Earth_Launch_Intro_Large;
            if (isIntro) {
                // Enables the vcam matching the launchpad size, then the end-camera call turns the
                // outro vcam off.
                SetupIntroCinematicVCAMForLaunchpad(cinematicBindingType);
                ActivateIntroCinematicEndCamera();
            }
            
            overlay.gameObject.SetActive(isIntro);
            
            // Overlay text is set only when the data has a vehicle and astroController is
            // assigned; otherwise overlay.Setup is not called.
            if (cinematicData.vehicle != null && astroController != null) {
                overlay.Setup(cinematicData.vehicle.Name, 
                    astroController.simulation.gamedata.FormatDate(astroController.simulation.universe.turn));
            }
            
            // Swaps the intro vcam off and the outro vcam on, which relies on currentIntroCamera
            // having been set by an earlier intro setup.
            if (cinematicBindingType == CinematicBinding.Type.Earth_Launch_Outro) {
                ActivateOutroCinematicEndCamera();
            }
        }

        // This is an overload to provide default args for the overriden method. In earlier versions, default args in overriden classes was allowed, now they aren't for compatibility reasons
        // See here for more info: https://learn.microsoft.com/en-us/dotnet/csharp/misc/cs1067
        public override void Play(CinematicBinding.Type cinematicBindingType, bool hideUI = true, Action<bool> onFinish = null) {
            // The base play starts first; everything below waits for loading to finish.
            base.Play(cinematicBindingType, hideUI, onFinish);

            // DelayWhile receives IsLoading as its condition and this lambda as the work to run
            // afterwards.
            this.DelayWhile(() => IsLoading, () => {
                // Clear launch site assets after plays. 
                foreach (var particle in environmentParticles) {
                    if (particle != null) {
                        particle.gameObject.SetActive(false);
                    }
                }
                
                foreach (var launchevents in environmentObjects) {
                    if (launchevents != null) {
                        launchevents.SetActive(false);
                    }
                }
                
                // Failure and success bindings of each size go to the vehicle physics; any other
                // binding, such as an intro or outro, starts neither.
                if (cinematicBindingType == CinematicBinding.Type.Earth_Launch_Failure_Small ||
                    cinematicBindingType == CinematicBinding.Type.Earth_Launch_Failure_Medium ||
                    cinematicBindingType == CinematicBinding.Type.Earth_Launch_Failure_Large) {
                    launchVehiclePhysics.PlayFailure(cinematicBindingType);
                }
                else if (cinematicBindingType == CinematicBinding.Type.Earth_Launch_Success_Small ||
                cinematicBindingType == CinematicBinding.Type.Earth_Launch_Success_Medium ||
                         cinematicBindingType == CinematicBinding.Type.Earth_Launch_Success_Large)
                {
                    launchVehiclePhysics.PlaySuccess(cinematicBindingType);
                }
                // The audio trigger is optional; when assigned it gets the agency and binding
                // before it is switched on.
                if (audioTrigger != null) {
                    audioTrigger.Setup(agency, cinematicBindingType);   
                    audioTrigger.gameObject.SetActive(true);
                }
                // We do this so that our launchpad is always in our FOV unless there's a critical mistake happening.
                // This means our particles are always spawning near to the launchpad. 
                TryAssignActiveLaunchpad();
            });
        }

        // We want to do this separately so that the mod support for launchpads doesn't affect the launchpad being enabled. 
        public void EnsureLaunchpadEnabled() {
            if (activeLaunchpad == null) return;
            activeLaunchpad.gameObject.SetActive(true);
        }

        private void TryAssignActiveLaunchpad() {
            if (launchpads != null) {
                // The scan runs inside a Delay call rather than at once; the first launchpad
                // active in the hierarchy wins and later ones are ignored, and if none is active
                // activeLaunchpad stays null.
                this.Delay(1, () => {
                    foreach (var launchpad in launchpads) {
                        if (launchpad.gameObject.activeInHierarchy) {
                            activeLaunchpad = launchpad;
                            break;
                        }
                    }   
                });
            }
        }

        public void DisableShadows() {
        }
        
        public void EnableShadows() {
        }
        
        /// <summary>
        /// Leaves countdownCamera untouched; only the countdown virtual camera is turned off.
        /// </summary>
        public Camera ActivateDefaultCamera() {
            defaultCamera.gameObject.SetActive(true);
            vcamCountdown.gameObject.SetActive(false);
            return defaultCamera;
        }

        public void ActivateCountdownCamera(bool setActive) {
            vcamCountdown.gameObject.SetActive(setActive);
        }

        /// <summary>
        /// All three intro vcams go off first, so exactly one is left enabled; a Medium binding,
        /// for example, leaves only vcamIdleIntroMediumLaunchpad on.
        /// </summary>
        public void SetupIntroCinematicVCAMForLaunchpad(CinematicBinding.Type launchpadBindingType) {
            vcamIdleIntroSmallLaunchpad.gameObject.SetActive(false);
            vcamIdleIntroMediumLaunchpad.gameObject.SetActive(false);
            vcamIdleIntroLargeLaunchpad.gameObject.SetActive(false);

            if (launchpadBindingType == CinematicBinding.Type.Earth_Launch_Intro_Small) {
                currentIntroCamera = vcamIdleIntroSmallLaunchpad;
            }
            else if (launchpadBindingType == CinematicBinding.Type.Earth_Launch_Intro_Medium) {
                currentIntroCamera = vcamIdleIntroMediumLaunchpad;
            }
            else if (launchpadBindingType == CinematicBinding.Type.Earth_Launch_Intro_Large) {
                currentIntroCamera = vcamIdleIntroLargeLaunchpad;
            }
            // late-added support for custom mod launchpads by defaulting to the large launchpad
            else {
                currentIntroCamera = vcamIdleIntroLargeLaunchpad;
            }
            
            currentIntroCamera.gameObject.SetActive(true);
        }
        
        public void ActivateIntroCinematicEndCamera() {
            currentIntroCamera.gameObject.SetActive(true);
            vcamIdleOutro.gameObject.SetActive(false);
        }

        public void ActivateOutroCinematicEndCamera() {
            currentIntroCamera.gameObject.SetActive(false);
            vcamIdleOutro.gameObject.SetActive(true);
        }

        // This is more to do with our launch than the generic cinematic flow so it should stay in this scene controller. 
        public void ResetFade() {
            // A missing fade image only logs an error and returns, so Setup carries on.
            if (fade == null) {
                Debug.LogError("We haven't assigned the fade component on the launch cinematic");
                return;
            }

            // A zero-duration DOFade to alpha 0 leaves the fade image transparent, clearing any
            // leftover cover before the cinematic.
            fade.DOFade(0, 0);
        }
    }
}
