/*
 * Drives the pre-launch screen for a mission, from the intro cinematic through a random launch
 * roll, the countdown, the launch cinematic, the result report and part levelling, then hands the
 * mission on to gameplay, results or autoresolve. The integer `mode` decides both what Continue
 * does next and which buttons and input actions are live. A launch event is picked once in
 * RefreshEvents and stored as an id. IsLaunchSuccessful, the network messages and the cinematics
 * all read that stored id, so the later steps depend on RefreshEvents having run first. The
 * `activeTween` field blocks Continue and Abort while an animation plays, and Update can speed
 * that animation up when skip is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrovel.Autoresolve;
using Valrovel.Common.Utilities;
using Valrovel.Model.LaunchConditions;
using Valrovel.Model.Modifiers;
using Valrovel.Tutorial;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Cinematics;
using Valrovel.View.Launch;
using static Valrovel.Data;
using DG.Tweening;
using DG.Tweening.Plugins;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Serves as the launch screen view and as the data source for tooltips and the tutorial. It
    /// exposes the autoresolve roll, its modifiers, the mission, the launch conditions, the agency,
    /// the vehicle and the vehicle upgrade through the IDataBinding interfaces.
    /// </summary>
    public class LaunchEventsScreen : AstroViewElement, IDataBinding<AutoresolveMission>, IDataBinding<List<ValueModifier>>, IDataBinding<Mission>, IDataBinding<LaunchConditions>, IDataBinding<Agency>, IDataBinding<Vehicle>, IDataBinding<VehicleUpgrade>, ITutorialBackground
    {
        // Report
        [Header("Report")]
        [SerializeField] private CanvasGroup reportCg = null;

        // Header
        [Header("Header")]
        [SerializeField] private RectTransform headerRt = null;
        [SerializeField] private CanvasGroup headerCg = null;

        [Header("Header Information")]
        [SerializeField] private AutoLocalise titleText = null;
        [SerializeField] private AutoLocalise missionNameText = null;
        [SerializeField] private AutoLocalise missionTypeText = null;

        [Space]
        [SerializeField] private MissionDifficultyRatingElement difficultyRating = null;

        // Description
        [Header("Description Text")]
        [SerializeField] private AutoLocalise descText = null;

        // Events selection
        [Header("Launch Events")]
        [SerializeField] private RectTransform eventsRt = null;
        [SerializeField] private CanvasGroup eventsCg = null;
        [SerializeField] private Transform eventsParent = null;
        [SerializeField] private HorizontalLayoutGroup cardLayout = null;

        [Space]
        [SerializeField] private LaunchEventTemplate eventTemplate = null;

        // Mission outlook
        [Header("Mission Outlook")]
        [SerializeField] private RectTransform launchOutlookRt = null;
        [SerializeField] private CanvasGroup launchOutlookCg = null;
        [SerializeField] private GameObject launchOutlookObject = null;

        [Space]
        [SerializeField] private TextSetter launchOutlookText = null;

        // Outlook Background
        [Header("Mission Outlook - Outlook Subheader")]
        [SerializeField] private RectTransform outlookBackgroundRt = null;
        [SerializeField] private GameObject outlookBackgroundObject = null;

        // Roll background
        [Header("Mission Outlook - Roll Background")]
        [SerializeField] private GameObject rollBackgroundObject = null;

        // Roll Background
        [Header("Mission Outlook - Roll Subheader")]
        [SerializeField] private RectTransform rollBackgroundRt = null;
        [SerializeField] private CanvasGroup rollBackgroundCg = null;

        // Roll Text
        [Header("Mission Outlook - Launch Results Subheader")]
        [SerializeField] private CanvasGroup launchResultsTextCg = null;
        [SerializeField] private AutoLocalise launchResultsText = null;

        // Experience Text
        [Header("Mission Outlook - Part Levelling Subheader")]
        [SerializeField] private CanvasGroup partExperienceTextCg = null;
        [SerializeField] private AutoLocalise partExperienceText = null;

        // Reliability Bar
        [Header("Mission Outlook - Reliability Bar")]
        [SerializeField] private ReliabilityBar reliabilityBar = null;

        // Weather conditions
        [Header("Weather Conditions")]
        [SerializeField] private RectTransform conditionsRt = null;
        [SerializeField] private CanvasGroup conditionsCg = null;
        [SerializeField] private GameObject conditionsObject = null;

        [Space]
        [SerializeField] private Image conditionsIcon = null;
        [SerializeField] private AutoLocalise conditionsText = null;

        // Vehicle upgrade text
        [Header("Vehicle Upgrades")]
        [SerializeField] private RectTransform vehicleUpgradeRt = null;
        [SerializeField] private CanvasGroup vehicleUpgradeCg = null;
        [SerializeField] private GameObject vehicleUpgradeObject = null;

        [Space]
        [SerializeField] private TextSetter vehicleUpgradeTex = null;
        [SerializeField] private Image vehicleUpgradeIcon = null;

        [Space]
        [SerializeField] private TutorialTooltipEvent vehicleUpgradeTooltip = null;

        // Footer
        [Header("Footer")]
        [SerializeField] private RectTransform footerRt = null;
        [SerializeField] private CanvasGroup footerCg = null;

        // Part Levelling
        [Header("Part Levels")]
        [SerializeField] private GameObject partsObject = null;
        [SerializeField] private RectTransform partsRt = null;
        [SerializeField] private HorizontalLayoutGroup partsLayout = null;
        [SerializeField] private CanvasGroup partsCg = null;

        [Space]
        [SerializeField] private PartExperienceTemplate partExperienceTemplate = null;

        // Countdown
        [Header("Countdown")]
        [SerializeField] private LaunchCinematicCountdown countdown = null;

        // Buttons
        [Header("Buttons")]
        [FormerlySerializedAs("reportAbortButton")]
        [SerializeField] private Button abortButton = null;
        [FormerlySerializedAs("reportContinueButton")]
        [SerializeField] private Button continueButton = null;
        [SerializeField] private Button autoResolveButton = null;
        [SerializeField] private AutoLocalise autoResolveText = null;

        [Header("Tutorial Colours")]
        [SerializeField] private Color defaultTutorialColor = default;
        [SerializeField] private Color clearSkyTutorialColor = default;


        [Header("Tweens")]
        [SerializeField] private int cardSpacing = 24;

        [Header("Skip Speedup")]
        [SerializeField] private float skipSpeedUp = 5f;

        /// <summary>
        /// Random value that chooses the launch event. RefreshEvents sets it, and the report
        /// sequence animates the reliability bar to it.
        /// </summary>
        private int roll;
        /// <summary>
        /// Launch event cards, one per generated event, recycled each time RefreshEvents runs.
        /// </summary>
        private MonoBehaviourPooler<Mission.LaunchResult.LaunchEvent, LaunchEventTemplate> eventsPooler;
        /// <summary>
        /// Part experience cards for the booster and upper stage, rebuilt in SetupEventsReport.
        /// </summary>
        private MonoBehaviourPooler<VehiclePart, PartExperienceTemplate> partsPooler;

        private Mission mission = null;

        /// <summary>
        /// Id of the event picked by the roll. Success checks, the launch messages and the
        /// autoresolve setup all resolve it through Sim.GetLaunchEvent.
        /// </summary>
        private string selectedEventId = null;

        private LaunchCinematicSceneController sceneController;
        /// <summary>
        /// Tween that is currently playing, or null. Each sequence's onComplete sets it back to
        /// null, and Continue and AbortAndReschedule do nothing while it is non-null.
        /// </summary>
        private Tween activeTween;
        /// <summary>
        /// Set false at the start of each sequence and true only after its first fade, so the first
        /// part of an entrance cannot be sped up by skip.
        /// </summary>
        private bool canSkipTween = false;

        private LaunchConditions launchConditions = null;

        /// <summary>
        /// Autoresolve calculation for the rest of the mission. It is non-null only after a
        /// successful launch for which GetAutoResolveRoll allowed one.
        /// </summary>
        private AutoresolveMission autoResolveRoll;

        /// <summary>
        /// Stages of the screen in the order Continue moves through them. The values are compared
        /// against the integer `mode` through casts.
        /// </summary>
        public enum Mode
        {
            None = 0,
            LaunchInspection = 1,
            LaunchContinued = 2,
            LaunchReport = 3,
            LaunchPartLevelling = 4,
        }

        /// <summary>
        /// True from the start of the launch cinematic until EndLaunchCinematics runs. While it is
        /// true, Update adds frame time to mainCinematicElapsed.
        /// </summary>
        private bool runningMainCinematic;
        /// <summary>
        /// Seconds the launch cinematic has played. A skip at or beyond the scene's
        /// shortSkipTimeElapsed is treated as a short skip.
        /// </summary>
        private float mainCinematicElapsed;

        private LaunchRequirementValidator.EType launchRequirement;
        private VehicleUpgrade vehicleUpgradeTooltipData;
        /// <summary>
        /// Vehicle rating rounded to an integer by SetupMissionOutlook. It is the base for the
        /// animated success percentage.
        /// </summary>
        private int rating;
        private int m_ratingAnimated;
        /// <summary>
        /// Integer that DOTween animates. Each write pushes the new value into the outlook text's
        /// "launchSuccess" variable, so the percentage counts up on screen.
        /// </summary>
        private int RatingAnimated
        {
            get => m_ratingAnimated;
            set
            {
                m_ratingAnimated = value;
                launchOutlookText.variables.Set("launchSuccess", m_ratingAnimated);
            }
        }

        private bool hasPartsToLevel;

        public Simulation Sim => client.simulation;
        
        /// <summary>
        /// Wires the three buttons, creates the two poolers over the hidden template objects and
        /// registers controller actions. Each action is registered with the modes passed beside it,
        /// so abort on Cancel is only registered for LaunchInspection.
        /// </summary>
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            abortButton.onClick.AddListener(AbortAndReschedule);
            continueButton.onClick.AddListener(Continue);
            autoResolveButton.onClick.AddListener(Autoresolve);

            eventsPooler = new MonoBehaviourPooler<Mission.LaunchResult.LaunchEvent, LaunchEventTemplate>(eventTemplate, eventsParent);
            partsPooler = new MonoBehaviourPooler<VehiclePart, PartExperienceTemplate>(partExperienceTemplate, partsRt);

            // The templates are only cloned by the poolers, so they are hidden to keep them from
            // showing as an extra card.
            eventTemplate.gameObject.SetActive(false);
            partExperienceTemplate.gameObject.SetActive(false);

            SetAction(UIAction.Navigate_Additional_Action_2, () => InvokeIfEnabled(autoResolveButton), new []{Mode.LaunchReport, Mode.LaunchPartLevelling});
            SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(abortButton), new []{Mode.LaunchInspection});
            SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(continueButton), new []{Mode.LaunchInspection, Mode.LaunchContinued, Mode.LaunchReport, Mode.LaunchPartLevelling});
        }

        /// <summary>
        /// Starts the screen for a mission. All work waits until the launch scene reports it has
        /// finished loading, then the screen resets to Mode.None, fills the header, builds new
        /// launch conditions and plays the mission control intro. OnIntroFinished continues the
        /// flow.
        /// </summary>
        public void Setup<T>(T sceneController, CinematicSetup cinematicSetup, Mission mission, LaunchRequirementValidator.EType launchRequirement) where T : LaunchCinematicSceneController
        {
            this.launchRequirement = launchRequirement;
            this.sceneController = sceneController;

            // The mission and other arguments are captured by the closure, so they are only
            // applied once sceneController.IsLoading turns false.
            this.DelayWhile(() => sceneController.IsLoading, () =>
            {
                SetMode(Mode.None);
                runningMainCinematic = false;
                this.mission = mission;
                titleText.tag = "Launch_Screen_Title";
                descText.tag = "Launch_Screen_Description";
                missionNameText.tag = mission.LocalisationTag();
                missionTypeText.tag = mission.LocalisationTagType();
                
                difficultyRating.SetDifficultyRating(astroController.simulation.GetMissionDifficulty(mission));

                SetTooltipInteractability(false);

                // The conditions multiplier starts at 1 and only a ConditionsLimit upgrade adds to
                // it. For example, an upgrade value of 0.25 gives 1.25 passed to LaunchConditions.
                float modifier = 1f;
                if (mission.vehicle.vehicleUpgrade != null && mission.vehicle.vehicleUpgrade.effect.type == VehicleUpgrade.Effect.EType.ConditionsLimit)
                {
                    modifier += mission.vehicle.vehicleUpgrade.effect.value;
                }

                launchConditions = new LaunchConditions(Sim.gamedata.rules.launch, modifier);
                // Publishes the freshly built conditions' status to the listener right after they
                // are created.
                LaunchConditionListener.Set(launchConditions.Status);
                AudioManager.Instance.Play(AudioClipId.Ambience_BaseScreen);

                RefreshButtonState();

                astroController.DisableBlurBehind(true);
                MissionControlCinematicScene missionControl = astroController.scenes.GetController<MissionControlCinematicScene>();
                // The camera binding runs in the scene add callback, so mission control renders
                // through the launch scene's default camera once it is added.
                astroController.scenes.Add<MissionControlCinematicScene>(missionControl, controlScene =>
                {
                    controlScene.BindCameras(sceneController.ActivateDefaultCamera());
                    sceneController.DisableShadows();
                });

                missionControl.Setup(new CinematicData(CinematicSetup.ECategory.Launch, mission, mission.currentPhaseIndex, mission.currentTaskIndex, MissionStateValidator.EType.None, LaunchStateValidator.EType.None), CinematicBinding.Type.MissionControl_Intro, false);
                
                // When the intro ends, whether or not it was skipped, blur is restored and the
                // mission control scene is unbound and unloaded, so it does not stay loaded behind
                // the launch scene.
                missionControl.Play(CinematicBinding.Type.MissionControl_Intro, true, skipped =>
                {
                    astroController.DisableBlurBehind(false);
                    
                    missionControl.UnbindCameras();
                    
                    astroController.scenes.Unload(missionControl);
                });
            });
        }

        /// <summary>
        /// Moves the screen into LaunchInspection. RefreshEvents must come after SetMode, because
        /// it returns early in any other mode.
        /// </summary>
        public void OnIntroFinished<T>(T sceneController, CinematicSetup cinematicSetup, Mission mission) where T : LaunchCinematicSceneController
        {
            sceneController.SetUIHidden(false);
            AudioManager.Instance.Play(AudioClipId.Ambience_LaunchScreen);
            SetMode(Mode.LaunchInspection);
            RefreshEvents();
            
            RefreshButtonState();

            sceneController.Overlay.gameObject.SetActive(false);
            sceneController.EnableShadows();
        }

        /// <summary>
        /// Returns null when there is no mission, when the simulation says the agency cannot
        /// autoresolve it, or when its template has no phases. Otherwise it builds the autoresolve
        /// calculation seeded with the chosen launch event.
        /// </summary>
        private AutoresolveMission GetAutoResolveRoll(Mission mission, Mission.LaunchResult.LaunchEvent launchEvent)
        {
            if (mission == null || !astroController.simulation.CanAgencyAutoResolveMission(mission) ||
                mission.template.PhaseCount == 0)
            {
                return null;
            }
            return new AutoresolveMission(agency, astroController.simulation, mission, launchEvent);
        }

        /// <summary>
        /// Recomputes the autoresolve roll from the currently selected event and, when one exists,
        /// writes its total success chance into the button text.
        /// </summary>
        private void SetAutoresolveData()
        {
            var launchEvent = Sim.GetLaunchEvent(selectedEventId);
            autoResolveRoll = GetAutoResolveRoll(mission, launchEvent);
            if (autoResolveRoll != null)
            {
                autoResolveText.variables.Set("value", autoResolveRoll.TotalSuccessChance);
            }
        }

        /// <summary>
        /// Opens a confirmation popup when the autoresolve warning setting is on. Otherwise it
        /// resolves immediately. The popup's confirm option calls ConfirmAutoResolve and cancel
        /// does nothing.
        /// </summary>
        private void Autoresolve()
        {
            if (autoResolveRoll == null)
            {
                return;
            }

            // The Controller.Instance and settings null checks mean that a missing settings object
            // skips the popup and resolves directly.
            if (Controller.Instance != null && Controller.Instance.settings != null && Controller.Instance.settings.general.autoResolveWarning)
            {
                astroController.clientViewer.GetPopup<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab).Setup
                (
                    "Autoresolve_ConfirmPopup_Header",
                    "Autoresolve_ConfirmPopup_Description",
                    false,
                    new GenericPopupElement.PopupToggleField("Autoresolve_Toggle_Message", UIAction.Navigate_Additional_Action_2,
                        isOn =>
                        {
                            // The toggle is a "don't warn again" choice, so turning it on stores
                            // the warning setting as false.
                            astroController.settings.SetAutoResolveWarning(!isOn, true);
                        }
                    ),
                    new GenericPopupElement.Option("Autoresolve_ConfirmPopup_Cancel", UIAction.Navigate_Cancel, null),
                    new GenericPopupElement.Option("Autoresolve_ConfirmPopup_Confirm", UIAction.Navigate_Additional_Action_1, ConfirmAutoResolve)
                );
            }
            else
            {
                ConfirmAutoResolve();
            }
        }
        
        /// <summary>
        /// Finishes the mission by autoresolve. It stops screen audio, applies the roll to the
        /// mission, reports the launch as a success, and then plays the failure or success
        /// cinematic of the current phase's final task before routing to the mission summary.
        /// </summary>
        private void ConfirmAutoResolve()
        {
            AudioManager.Instance.Stop(AudioClipId.Music_Loop_Neutral);
            AudioManager.Instance.Stop(AudioClipId.Music_Loop_Tense);
            AudioManager.Instance.Stop(AudioClipId.Ambience_LaunchScreen);
            AudioManager.Instance.Stop(AudioClipId.Ambience_BaseScreen);

            // Mission data is updated before the launch message is sent, and the message
            // re-fetches `mission` from the agency afterwards.
            autoResolveRoll.UpdateMissionData();
            
            // The autoresolve button is only shown after a successful launch, so the launch itself
            // is reported as a success here.
            SendAgencyLaunchMessage(true);

            int phaseIndex = mission.currentPhaseIndex;
            MissionTemplate.Phase phase = mission.currentPhase;
            // For example, with PhaseCount 3 only phaseIndex 2 counts as the last phase. This flag
            // decides where EnterMissionSummary sends the player.
            bool isLastPhase = phaseIndex == mission.template.PhaseCount - 1;
            // The cinematics come from the last task of the current phase, since autoresolve skips
            // the intermediate tasks.
            int taskIndex = phase.tasks.Length - 1;
            MissionTemplate.Phase.Task phaseTask = phase.tasks[taskIndex];
            
            astroController.clientViewer.EnterEmptyContext();

            if (autoResolveRoll.Result == AutoresolveMission.EResult.Failure)
            {
                AudioManager.Instance.Play(AudioClipId.Music_MissionFailure);
                // An empty failure sequence goes straight to the summary without a fade or
                // cinematic.
                if (phaseTask.cinematicFailureSequence.Length > 0)
                {
                    Blackout.instance.FadeInOut(0.4f, () =>
                    {
                        CinematicSequence sequence = CinematicSequence.CreateFromMission(mission, phaseTask.cinematicFailureSequence,
                            phaseIndex, taskIndex, MissionStateValidator.EType.Failure,
                            LaunchStateValidator.EType.Success);

                        astroController.clientViewer.PlayCinematicSequence(sequence, cinematicSetup =>
                        {
                            // A cinematic setup that deactivates itself on finish asks the summary
                            // to re-enter the default scene.
                            bool enterDefaultScene = cinematicSetup != null && cinematicSetup.SetInactiveOnFinish;
                            EnterMissionSummary(false, isLastPhase, enterDefaultScene);
                        });
                    });
                }
                else
                {
                    EnterMissionSummary(false, isLastPhase);
                }
            }
            else
            {
                AudioManager.Instance.Play(AudioClipId.Music_MissionSuccess);
                
                if (phaseTask.cinematicSuccessSequence.Length > 0)
                {
                    Blackout.instance.FadeInOut(
                        () =>
                        {
                            // Both flags are cleared before loading, so the readiness lambda
                            // passed to FadeInOut cannot be satisfied by a value left over from an
                            // earlier load. The scene callbacks are what set them back to true.
                            MissionGameplayScene.payloadLoadedFlag = false;
                            MissionGameplayScene.backgroundLoadedFlag = false;
                            // The payload model name comes from the current task's override when
                            // TryGetPayloadModelNameOverride finds one, and from the payload's own
                            // model name otherwise.
                            astroController.scenes.LoadAndSwitch<MissionGameplayScene>("MissionGameplayScene", scene =>
                            {
                                scene.SetPayload(mission.Payload, false, (mission.currentTask.TryGetPayloadModelNameOverride(mission.Payload.modelName, out string modelNameOverride) ? modelNameOverride : mission.Payload.modelName));
                                scene.SetMissionBackground(phaseTask.backgroundId);
                                scene.SetMissionBackgroundElements(astroController.simulation, mission, mission.vehicle);
                            });


                            CinematicSequence sequence = CinematicSequence.CreateFromMission(mission, phaseTask.cinematicSuccessSequence,
                                phaseIndex, taskIndex, MissionStateValidator.EType.Success,
                                LaunchStateValidator.EType.Success);

                            astroController.clientViewer.PlayCinematicSequence(sequence, cinematicSetup =>
                            {
                                bool enterDefaultScene = cinematicSetup != null && cinematicSetup.SetInactiveOnFinish;
                                EnterMissionSummary(true, isLastPhase, enterDefaultScene);
                            }, (sceneController, cinematicSetup) =>
                            {
                                // During mission control success cinematics, mission control is
                                // re-bound to the gameplay scene's render texture cameras so its
                                // screens show the payload scene.
                                if (sceneController != null && cinematicSetup != null)
                                {
                                    if (cinematicSetup.Type == CinematicBinding.Type.MissionControl_Success_Milestone || cinematicSetup.Type == CinematicBinding.Type.MissionControl_Success_Generic)
                                    {
                                        MissionGameplayScene missionGameplayScene = astroController.scenes.GetController<MissionGameplayScene>();
                                        ((MissionControlCinematicScene)sceneController).BindCameras(missionGameplayScene.RenderTextureCameras);
                                    }
                                }
                            });
                        }, () => MissionGameplayScene.backgroundLoadedFlag && MissionGameplayScene.payloadLoadedFlag);
                }
                else
                {
                    EnterMissionSummary(true, isLastPhase, false);
                }
            }
        }

        /// <summary>
        /// Opens the results context. When results close, the mission control scene is unloaded and
        /// the player is routed as follows. The final Mars mission's last phase, on success, goes
        /// to the game summary and then crew status. Any other last phase, or any failure, goes to
        /// crew status if the mission carried astronauts, otherwise to the default context. A
        /// successful non-final phase goes to the default context.
        /// </summary>
        private void EnterMissionSummary(bool success, bool isLastPhase, bool enterDefaultScene = false)
        {
            astroController.clientViewer.EnterMissionResultsContext(mission, success, 0, () =>
            {
                MissionControlCinematicScene missionControl = astroController.scenes.GetController<MissionControlCinematicScene>();
                missionControl.UnbindCameras();
                astroController.scenes.Unload(missionControl);
                if (mission.template.IsFinalMarsMission & isLastPhase && success)
                {
                    astroController.clientViewer.EnterGameSummaryContext(mission, false, () =>
                    {
                        astroController.clientViewer.EnterCrewStatusContext(mission);
                    });
                }
                else if (isLastPhase || !success )
                {
                    // Uncrewed missions have no crew screen to show, so they fall back to the
                    // default context.
                    if (mission.AstronautCount > 0) 
                    {
                        astroController.clientViewer.EnterCrewStatusContext(mission);
                    }
                    else
                    {
                        astroController.clientViewer.EnterDefaultContext();
                    }
                }
                else
                {
                    astroController.clientViewer.EnterDefaultContext();
                }
            }, false, null, enterDefaultScene, autoResolveRoll);
        }

        /// <summary>
        /// Shows buttons by mode. Abort appears only in LaunchInspection. Continue appears in every
        /// mode except None and LaunchContinued. Autoresolve appears only in LaunchPartLevelling,
        /// and only when a roll exists and the launch succeeded.
        /// </summary>
        private void RefreshButtonState()
        {
            switch (mode)
            {
                case (int)Mode.None:
                    abortButton.gameObject.SetActive(false);
                    continueButton.gameObject.SetActive(false);
                    autoResolveButton.gameObject.SetActive(false);
                    break;
                case (int)Mode.LaunchInspection:
                    abortButton.gameObject.SetActive(true);
                    continueButton.gameObject.SetActive(true);
                    autoResolveButton.gameObject.SetActive(false);
                    break;
                case (int)Mode.LaunchContinued:
                    abortButton.gameObject.SetActive(false);
                    continueButton.gameObject.SetActive(false);
                    autoResolveButton.gameObject.SetActive(false);
                    break;
                case (int)Mode.LaunchReport:
                    abortButton.gameObject.SetActive(false);
                    continueButton.gameObject.SetActive(true);
                    autoResolveButton.gameObject.SetActive(false);
                    break;
                case (int)Mode.LaunchPartLevelling:
                    abortButton.gameObject.SetActive(false);
                    continueButton.gameObject.SetActive(true);
                    // Reads autoResolveRoll, so SetAutoresolveData must run before this in the
                    // success path of Continue.
                    autoResolveButton.gameObject.SetActive(autoResolveRoll != null && IsLaunchSuccessful());
                    break;
            }
        }

        /// <summary>
        /// Switches to the report stage and builds a part experience card for each real stage of
        /// the vehicle, then picks the experience description from how many are maxed.
        /// </summary>
        private void SetupEventsReport()
        {
            SetMode(Mode.LaunchReport);
            titleText.tag = "Launch_Screen_Report_Title";
            descText.tag = "Launch_Screen_Report_Description";

            var list = new List<VehiclePart>();

            Vehicle vehicle = mission.vehicle;
            // A part whose id is "None" is an empty slot and gets no card. A vehicle with neither
            // part produces an empty list.
            if (vehicle.booster != null && vehicle.booster.id != "None")
            {
                list.Add(vehicle.booster);
            }
            if (vehicle.upper != null && vehicle.upper.id != "None")
            {
                list.Add(vehicle.upper);
            }
            
            // Clearing before SetActive removes cards left from an earlier launch, so only this
            // vehicle's parts are shown.
            partsPooler.Clear();
            partsPooler.SetActive(list, false);

            partsPooler.MapActive((part, instance) =>
            {
                instance.Populate(agency, Sim, part, vehicle, mission.Payload);
            });

            SetPartsExperienceDescription(list);
        }

        /// <summary>
        /// Counts parts at level 5 as maxed. All maxed selects the "none" text and clears
        /// hasPartsToLevel, none maxed selects "all", and a mix selects "some". For example, a
        /// level 5 booster with a level 2 upper stage gives "some".
        /// </summary>
        private void SetPartsExperienceDescription(List<VehiclePart> list)
        {
            int maxedPartsCount = 0;
            foreach (VehiclePart part in list)
            {
                if (Sim.GetAgencyPartLevel(agency, part) == 5)
                {
                    maxedPartsCount++;
                }
            }

            hasPartsToLevel = true;
            // An empty list also takes this branch, because 0 maxed equals a count of 0.
            if (maxedPartsCount == list.Count)
            {
                partExperienceText.tag = "Launch_Screen_Experience_None_Desc";
                hasPartsToLevel = false;
            }
            else if (maxedPartsCount == 0)
            {
                partExperienceText.tag = "Launch_Screen_Experience_All_Desc";
            }
            else
            {
                partExperienceText.tag = "Launch_Screen_Experience_Some_Desc";
            }
        }

        /// <summary>
        /// Hides every card except the chosen event and then starts the report animation that
        /// reveals it.
        /// </summary>
        private void LaunchReportTweens()
        {
            ShowSelectedEvent(eventsPooler.Instances, selectedEventId);
            
            activeTween = LaunchReportSequence();
        }

        /// <summary>
        /// Generates the launch events and outlook, fills the cards, rolls for the outcome and
        /// starts the entrance animation. It does nothing outside LaunchInspection.
        /// </summary>
        private void RefreshEvents()
        {
            if (mode != (int)Mode.LaunchInspection) return;

            sceneController.ResetFade();

            // The rating from event generation feeds the outlook. The events carry the
            // launchChance weights used by the roll below.
            List<Mission.LaunchResult.LaunchEvent> launchEvents = Sim.GenerateLaunchEvents(agency, mission, launchConditions, out float rating);
            
            SetupMissionOutlook(launchConditions, rating);
            SetupVehicleUpgrade(mission.vehicle.vehicleUpgrade);

            eventsPooler.Clear();
            eventsPooler.SetActive(launchEvents, false);
            
            eventsPooler.MapActive((@event, instance) =>
            {
                instance.Populate(@event);
            });

            // The roll normally starts at 1. If the most recent completed attempt at the same
            // mission failed its launch, the minimum is raised to a difficulty-dependent bonus,
            // which moves the roll toward the later events in the list.
            int minimumRollValue = 1;
            if (TryGetPreviousMissionLaunchResult(mission, agency.missions, out Mission.LaunchResult.State launchState))
            {
                if (launchState == Mission.LaunchResult.State.Failure)
                {
                    minimumRollValue = client.simulation.gamedata.rules.playerLaunchRollBonus.Get(client.simulation.universe.scenarioModification.missionDifficulty);
                }
            }
            // Unity's integer Random.Range excludes its upper bound, so the roll lies in the range
            // from minimumRollValue to 99.
            roll = UnityEngine.Random.Range(minimumRollValue, 100);
            int total = 0;
            // Picks the first event whose running total of launchChance reaches the roll. For
            // example, with chances 10, 30 and 60 and a roll of 35, the totals are 10 and then 40,
            // so the second event is chosen.
            for(var i = 0; i < launchEvents.Count; i++)
            {
                var launchEvent = launchEvents[i];

                total += launchEvent.launchChance;

                // The last-index check guarantees a selection even when the chances add up to less
                // than the roll. An empty event list leaves selectedEventId unchanged.
                if (roll <= total || i == launchEvents.Count - 1)
                {
                    selectedEventId = launchEvent.id;
                    break;
                }
            }
            
            activeTween = InSequence();
        }

        /// <summary>
        /// Finds the completed mission with the same stats id and the highest launchTurn above 0,
        /// and returns its launch state. For example, failed attempts on turns 3 and 7 followed by
        /// a success on turn 9 give Success. When nothing matches it returns false and launchState
        /// stays Success.
        /// </summary>
        private bool TryGetPreviousMissionLaunchResult(Mission currentMission, List<Mission> pastMissions, out Mission.LaunchResult.State launchState)
        {
            int launchTurn = 0;
            bool foundPreviousMissionAttempt = false;
            launchState = Mission.LaunchResult.State.Success;
            foreach (var pastMission in pastMissions)
            {
                if (pastMission.IsComplete && currentMission.GetStatsId() == pastMission.GetStatsId() && pastMission.launchTurn > launchTurn)
                {
                    launchTurn = pastMission.launchTurn;
                    launchState = pastMission.launchResult.state;
                    foundPreviousMissionAttempt = true;
                }
            }
            return foundPreviousMissionAttempt;
        }

        /// <summary>
        /// Entrance animation for LaunchInspection. It hides the parts, roll background and cards,
        /// slides in the header, outlook, conditions and upgrade panels, then counts the success
        /// percentage up while the reliability bar animates. Panels become interactive and the
        /// footer fades in only in onComplete.
        /// </summary>
        [ContextMenu("Test Tween In")]
        private Tween InSequence()
        {
            canSkipTween = false;

            reportCg.alpha = 1f;
            headerCg.alpha = 0f;
            eventsParent.gameObject.SetActive(false);
            partsCg.gameObject.SetActive(false);
            rollBackgroundObject.gameObject.SetActive(false);

            footerCg.alpha = 0f;
            footerCg.interactable = footerCg.blocksRaycasts = false;

            conditionsCg.alpha = 0f;
            conditionsCg.interactable = conditionsCg.blocksRaycasts = false;

            vehicleUpgradeCg.alpha = 0f;
            vehicleUpgradeCg.interactable = vehicleUpgradeCg.blocksRaycasts = false;

            launchOutlookCg.alpha = 0f;
            
            reliabilityBar.ShowRanges(true);
            SetTooltipInteractability(false);

            // These chances include the launch conditions, while SetupMissionOutlook set the bar
            // up without them. The bar therefore tweens from the vehicle-only ranges to the
            // condition-adjusted ones.
            var (critical, negative, neutral, positive) = Sim.GetLaunchChances(agency, mission, launchConditions, out float showRating);

            Sequence sequence = DOTween.Sequence();
            // The header and outlook slide in together. Skip is enabled only after that first half
            // second.
            sequence.Append(FadeFromBottom(launchOutlookRt, launchOutlookCg, 1f, 0f, 0.5f))
                .Join(FadeFromTop(headerRt, headerCg, 1f, 0f, 0.5f))
                .AppendCallback(() => {
                    canSkipTween = true;
                })
                .AppendInterval(0.5f)
                .Append(FadeFromRight(conditionsRt, conditionsCg, 1f, 0f, 0.5f))
                .Join(FadeFromLeft(vehicleUpgradeRt, vehicleUpgradeCg, 1f, 0f, 0.5f))
                .AppendInterval(0.5f)
                .Append(DOTween.To(() => RatingAnimated, x => RatingAnimated = x, Mathf.Clamp(rating + launchConditions.Modifier, 1, 99), 1f));
            // The bar tween is joined to the last appended step, so it runs alongside the
            // percentage count, which goes to rating plus the conditions modifier clamped to 1–99.
            // For example, a rating of 62 with a modifier of -10 ends at 52.
            sequence.Join(reliabilityBar.TweenSetup(critical, negative, neutral, positive, 1f, true, mission.template.IsSoundingRocking));
            // Interaction and tooltips are enabled only here, so nothing can be clicked while the
            // panels are still moving.
            sequence.onComplete += () =>
            {
                footerCg.interactable = footerCg.blocksRaycasts = true;
                conditionsCg.interactable = conditionsCg.blocksRaycasts = true;
                vehicleUpgradeCg.interactable = vehicleUpgradeCg.blocksRaycasts = true;
                SetTooltipInteractability(true);
                footerCg.DOFade(1, 0.5f);
                activeTween = null;
            };

            return sequence;
        }

        /// <summary>
        /// Report animation after the launch cinematic. The report fades in, the bar's ranges are
        /// hidden, the bar animates to the stored roll and then the chosen event card slides up
        /// from below. Events and the footer become interactive only on completion.
        /// </summary>
        private Tween LaunchReportSequence()
        {
            canSkipTween = false;

            reportCg.alpha = 0f;
            headerCg.alpha = 1f;
            headerCg.interactable = true;
            launchOutlookCg.interactable = launchOutlookCg.blocksRaycasts;

            footerCg.alpha = 0f;
            footerCg.interactable = footerCg.blocksRaycasts = false;

            eventsCg.alpha = 0f;
            eventsCg.interactable = eventsCg.blocksRaycasts = false;
            eventsCg.gameObject.SetActive(true);

            partsCg.alpha = 0f;
            partsCg.interactable = partsCg.blocksRaycasts = false;
            partsCg.gameObject.SetActive(false);

            rollBackgroundObject.gameObject.SetActive(true);
            launchResultsTextCg.alpha = 1f;
            partExperienceTextCg.alpha = 0f;

            SetTooltipInteractability(false);

            Sequence sequence = DOTween.Sequence();
            // Skip becomes possible after the report's fade-in, so the roll reveal can be sped up
            // but the first fade cannot.
            sequence.Append(FadeIn(reportCg, 0.5f))
                .AppendCallback(() => {
                    canSkipTween = true;
                })
                .AppendInterval(0.5f)
                .Append(reliabilityBar.TweenShowRanges(false, 0.5f))
                .Append(reliabilityBar.TweenReliabilityRoll(roll))
                .AppendInterval(0.5f)
                .Append(FadeFromBottom(eventsRt, eventsCg, 1f, 0f, 0.5f));
            // Parts stay non-interactive in this stage. They belong to LaunchPartLevelling.
            sequence.onComplete += () =>
            {
                headerCg.interactable = true;
                footerCg.interactable = footerCg.blocksRaycasts = true;
                eventsCg.interactable = eventsCg.blocksRaycasts = true;
                partsCg.interactable = partsCg.blocksRaycasts = false;
                SetTooltipInteractability(true);
                footerCg.DOFade(1, 0.5f);
                
                astroController.gameUI.ResetControllerUICursor();
                
                activeTween = null;
            };

            return sequence;
        }

        /// <summary>
        /// Part levelling animation. The event cards slide up and out while the launch results
        /// caption fades, the part cards slide in with the experience caption, and then each part's
        /// level-up animation plays one after another.
        /// </summary>
        private Tween PartLevellingSequence()
        {
            canSkipTween = false;

            reportCg.alpha = 1f;
            headerCg.alpha = 1f;
            headerCg.interactable = true;

            footerCg.alpha = 0f;
            footerCg.interactable = footerCg.blocksRaycasts = false;

            eventsCg.alpha = 0f;
            eventsCg.interactable = eventsCg.blocksRaycasts = false;
            eventsCg.gameObject.SetActive(false);

            partsCg.alpha = 0f;
            partsCg.interactable = partsCg.blocksRaycasts = false;
            partsCg.gameObject.SetActive(true);

            rollBackgroundObject.gameObject.SetActive(true);
            launchResultsTextCg.alpha = 1f;
            partExperienceTextCg.alpha = 0f;

            Sequence sequence = DOTween.Sequence();
            // FadeToTop moves the events panel up one parent height while fading it from 1 to 0.
            sequence.Append(FadeToTop(eventsRt, eventsCg, 0f, 1f, 0.5f))
                .Join(launchResultsTextCg.DOFade(0, 0.5f))
                .AppendCallback(() => {
                    canSkipTween = true;
                })
                .AppendInterval(0.1f)
                .Append(FadeFromBottom(partsRt, partsCg, 1f, 0f, 0.5f))
                .Join(FadeIn(partExperienceTextCg, 0.5f))
                .AppendInterval(0.25f);

            // Level-ups are appended rather than joined, so the parts animate in pooler order, one
            // at a time, after the cards have slid in.
            int count = partsPooler.Instances.Count;
            for (int i = 0; i < count; i++)
            {
                var instance = partsPooler.Instances[i];
                sequence.Append(instance.AnimateLevelUp());
            }

            sequence.onComplete += () =>
            {
                headerCg.interactable = true;
                footerCg.interactable = footerCg.blocksRaycasts = true;
                eventsCg.interactable = eventsCg.blocksRaycasts = false;
                partsCg.interactable = partsCg.blocksRaycasts = true;
                SetTooltipInteractability(true);
                footerCg.DOFade(1, 0.5f);
                activeTween = null;
            };

            return sequence;
        }

        private Tween TweenCards<T>(HorizontalLayoutGroup layout, List<T> list, bool expand, string selectedId = null) where T : IExpandTweenable
        {
            var deselectedCardWidthOffset = -eventTemplate.GetComponent<LayoutElement>().minWidth;

            float oldWidth;
            float targetWidth;
            float oldAlpha;
            float targetAlpha;

            if (expand)
            {
                oldWidth = deselectedCardWidthOffset;
                targetWidth = cardSpacing;
                oldAlpha = 0f;
                targetAlpha = 1f;
            }
            else
            {
                oldWidth = cardSpacing;
                targetWidth = deselectedCardWidthOffset;
                oldAlpha = 1f;
                targetAlpha = 0f;
            }

            layout.spacing = oldWidth;

            for (var i = 0; i < list.Count; i++)
            {
                list[i].CanvasGroup.alpha = oldAlpha;
            }

            Sequence sequence = DOTween.Sequence();
            sequence.Join(DOTween.To(() => layout.spacing, x =>
            {
                layout.spacing = x;
            }, targetWidth, 0.6f));

            for (var i = 0; i < list.Count; i++)
            {
                if (!expand)
                {
                    if (!string.IsNullOrEmpty(selectedId))
                    {
                        if (list[i].Id == selectedId)
                        {
                            continue;
                        }
                    }
                }

                sequence.Join(list[i].CanvasGroup.DOFade(targetAlpha, expand ? 0.6f : 0.3f));
            }

            sequence.SetEase(Ease.InOutQuad);

            return sequence;
        }

        /// <summary>
        /// Deactivates every card except the one whose Id matches. A null or empty id deactivates
        /// all of them.
        /// </summary>
        private void ShowSelectedEvent<T>(List<T> list, string selectedID = null) where T : IExpandTweenable
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (!string.IsNullOrEmpty(selectedID))
                {
                    if (list[i].Id == selectedID)
                    {
                        continue;
                    }
                }

                list[i].CanvasGroup.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets alpha to 0 first, so the fade always runs 0 to 1 whatever the group's current
        /// alpha.
        /// </summary>
        private Tween FadeIn(CanvasGroup cg, float time = 0.3f)
        {
            cg.alpha = 0f;
            return cg.DOFade(1f, time);
        }

        /// <summary>
        /// Anchors are in the parent's normalized space. Starting at (0,1)–(1,2) places the panel
        /// exactly one parent height above its final stretch of (0,0)–(1,1). The other Fade helpers
        /// shift by one parent size in their own direction the same way.
        /// </summary>
        private Tween FadeFromTop(RectTransform rt, CanvasGroup cg, float toAlpha = 1f, float fromAlpha = 0f, float time = 0.3f)
        {
            return FadeDirection(rt, cg, new Vector2(0f, 1f), new Vector2(1f, 2f), new Vector2(0f, 0f), new Vector2(1f, 1f), toAlpha, fromAlpha, time);
        }

        private Tween FadeToTop(RectTransform rt, CanvasGroup cg, float toAlpha = 0f, float fromAlpha = 1f, float time = 0.3f)
        {
            return FadeDirection(rt, cg, new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(1f, 2f), toAlpha, fromAlpha, time);
        }

        private Tween FadeFromBottom(RectTransform rt, CanvasGroup cg, float toAlpha = 1f, float fromAlpha = 0f, float time = 0.3f)
        {
            return FadeDirection(rt, cg, new Vector2(0f, -1f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(1f, 1f), toAlpha, fromAlpha, time);
        }

        private Tween FadeFromLeft(RectTransform rt, CanvasGroup cg, float toAlpha = 1f, float fromAlpha = 0f, float time = 0.3f)
        {
            return FadeDirection(rt, cg, new Vector2(-1f, 0f), new Vector2(0f, 1f), new Vector2(0f, 0f), new Vector2(1f, 1f), toAlpha, fromAlpha, time);
        }

        private Tween FadeFromRight(RectTransform rt, CanvasGroup cg, float toAlpha = 1f, float fromAlpha = 0f, float time = 0.3f)
        {
            return FadeDirection(rt, cg, new Vector2(1f, 0f), new Vector2(2f, 1f), new Vector2(0f, 0f), new Vector2(1f, 1f), toAlpha, fromAlpha, time);
        }

        /// <summary>
        /// Snaps the anchors and alpha to their start values, then tweens anchor min, anchor max
        /// and alpha together over the same time. The panel slides and fades as one step in the
        /// returned sequence.
        /// </summary>
        private Tween FadeDirection(RectTransform rt, CanvasGroup cg, Vector2 anchorMinStart, Vector2 anchorMaxStart, Vector2 anchorMinEnd, Vector2 anchorMaxEnd, float toAlpha = 1f, float fromAlpha = 0f, float time = 0.3f)
        {
            rt.anchorMin = anchorMinStart;
            rt.anchorMax = anchorMaxStart;

            cg.alpha = fromAlpha;

            Sequence sequence = DOTween.Sequence();
            sequence.Join(rt.DOAnchorMin(anchorMinEnd, time));
            sequence.Join(rt.DOAnchorMax(anchorMaxEnd, time));
            sequence.Join(cg.DOFade(toAlpha, time));

            return sequence;
        }

        /// <summary>
        /// Rounds the vehicle rating, sets up the reliability bar from vehicle-only chances (null
        /// conditions), and fills the conditions text and icon. It also sets the initial success
        /// text, which is the rating clamped to 1–99 before the conditions modifier is applied.
        /// </summary>
        private void SetupMissionOutlook(LaunchConditions conditions, float vehicleRating)
        {
            rating = MathUtility.RoundToInt(vehicleRating);
            // Passing null conditions here gives the bar a baseline that InSequence then tweens to
            // the condition-adjusted chances.
            var (critical, negative, neutral, positive) = Sim.GetLaunchChances(agency, mission, null, out _);

            reliabilityBar.Setup(critical, negative, neutral, positive, true, mission.template.IsSoundingRocking);

            conditionsText.tag = $"LaunchConditions_{conditions.Status}";
            conditionsText.variables.Set("value", conditions.ModifierPercentage);

            // Seeds the displayed percentage. RatingAnimated overwrites this same variable during
            // InSequence.
            launchOutlookText.variables.Set("launchSuccess", Mathf.Clamp(rating, 1, 99));

            // Maps the status onto the rating colour scale by multiplying its integer value by 20
            // and subtracting 1. For example, a status with value 3 is coloured as rating 59.
            SetRatingTextColor(conditionsText, (int) conditions.Status * 20 - 1);
            // The outlook colour uses the rating including the conditions modifier, matching the
            // value that InSequence animates to.
            SetRatingTextColor(launchOutlookText, rating + conditions.Modifier);
            
            // A null sprite keeps whatever icon was already assigned.
            Sprite sprite = ViewData.GetLaunchConditionsSprite(conditions.Status);
            if (sprite != null)
            {
                conditionsIcon.sprite = sprite;
            }
        }

        /// <summary>
        /// Shows the upgrade panel and its tooltip only when the vehicle has an upgrade, and stores
        /// the upgrade for the VehicleUpgrade binding. With no upgrade it returns after hiding
        /// them, leaving the previous tooltip data in place.
        /// </summary>
        private void SetupVehicleUpgrade(VehicleUpgrade vehicleUpgrade)
        {
            vehicleUpgradeObject.SetActive(vehicleUpgrade != null);
            vehicleUpgradeTooltip.Enabled = vehicleUpgrade != null;
            if (vehicleUpgrade == null) return;
            vehicleUpgradeTooltipData = vehicleUpgrade;
            vehicleUpgradeTex.text = vehicleUpgrade.NameLocalised;
            Sprite sprite = ViewData.GetVehicleUpgradeSprite(vehicleUpgrade);
            if (sprite != null)
            {
                vehicleUpgradeIcon.sprite = sprite;
            }
        }

        /// <summary>
        /// Turns the outlook panel and the reliability bar tooltips on or off together. The tween
        /// sequences disable them at start and re-enable them on completion.
        /// </summary>
        public void SetTooltipInteractability(bool interactable)
        {
            launchOutlookCg.interactable = launchOutlookCg.blocksRaycasts = interactable;
            reliabilityBar.SetTooltipRaycastersActive(interactable);
        }

        private void SetRatingTextColor(TextSetter text, int rating)
        {
            var col = ViewData.GetRatingThresholdColour(rating);
            
            text.color = col;
        }

        private void SetupEvent(Mission.LaunchResult.LaunchEvent launchEvent, LaunchEventTemplate element)
        {
            element.Populate(launchEvent);
        }

        /// <summary>
        /// Chooses the countdown voice by agency type. Agency types not listed here fall back to
        /// the USA series.
        /// </summary>
        private AudioClipSeries GetCountdownSeries()
        {
            switch (agency.type)
            {
                case Agency.Type.Russia:
                    return AudioManager.Instance.GetClipSeries(AudioClipId.Countdown_RUS);
                case Agency.Type.Europe:
                    return AudioManager.Instance.GetClipSeries(AudioClipId.Countdown_ESA);
                case Agency.Type.China:
                    return AudioManager.Instance.GetClipSeries(AudioClipId.Countdown_CNA);
                case Agency.Type.Japan:
                    return AudioManager.Instance.GetClipSeries(AudioClipId.Countdown_JAP);
            }

            return AudioManager.Instance.GetClipSeries(AudioClipId.Countdown_USA);
        }

        /// <summary>
        /// Polls the gameplay skip action each frame. Holding it keeps speeding tweens for as long
        /// as it reports pressed.
        /// </summary>
        private bool SkipPressed()
        {
            return controller.actionSet.IsPressed(UIAction.Mission_Gameplay_Skip);
        }

        /// <summary>
        /// Handles skip while the screen's root is active. During the launch cinematic it ensures
        /// the countdown has ended. It speeds up the active tween by skipSpeedUp once that tween
        /// allows skipping, or otherwise ends a running, unpaused countdown.
        /// </summary>
        private void Update()
        {
            if (!root.activeInHierarchy)
            {
                return;
            }

            if (runningMainCinematic)
            {
                mainCinematicElapsed += Time.deltaTime;
            }

            // The timeScale change is not reset here. The tween keeps the faster speed until it
            // completes and activeTween is cleared.
            if (SkipPressed())
            {
                if (runningMainCinematic)
                {
                    countdown.EnsureEnded();
                }

                if (activeTween != null && canSkipTween)
                {
                    activeTween.timeScale = skipSpeedUp;
                }
                else if (countdown.Active && !countdown.Paused)
                {
                    countdown.End();
                }
            }
        }

        /// <summary>
        /// Delay handed to the countdown for the vehicle size class. Unsupported classes log an
        /// error and use 7.
        /// </summary>
        private float GetCountdownLiftoffDelay()
        {
            switch (launchRequirement)
            {
                case LaunchRequirementValidator.EType.Small:  return 7.215f;
                case LaunchRequirementValidator.EType.Medium: return 6.4f;
                case LaunchRequirementValidator.EType.Large:  return 8.2f;
                default:
                    Debug.LogError("Unsupported launch requirement type");
                    return 7;
            }
        }

        /// <summary>
        /// Advances the screen by one stage according to the current mode. It is ignored while any
        /// tween is active. It is called by the Continue button, the controller action and, as the
        /// callback passed to the countdown, once more after the countdown ends.
        /// </summary>
        private void Continue()
        {
            if (activeTween != null)
            {
                return;
            }

            sceneController.Overlay.gameObject.SetActive(false);

            // Inspection to countdown. The report is faded out, the countdown camera is enabled
            // and a countdown is started with this method as its callback. Because the mode is
            // already LaunchContinued when that callback fires, the next branch runs.
            if (mode == (int) Mode.LaunchInspection)
            {
                SetMode(Mode.LaunchContinued);

                SetTooltipInteractability(false);
                reportCg.DOFade(0, 0.1f);
                AudioManager.Instance.Stop(AudioClipId.Ambience_LaunchScreen);
                sceneController.ActivateCountdownCamera(true);
                astroController.gameUI.SetControllerUICursorActive(false);
                // The arguments are a starting count of 5, the agency's voice series, a null
                // argument, this method as the callback, and a timing value followed by the
                // size-based liftoff delay.
                countdown.Begin(
                    5,
                    GetCountdownSeries(),
                    null,
                    Continue,
                    0.832f,
                    GetCountdownLiftoffDelay()
                );

                RefreshButtonState();
            }
            else if (mode == (int) Mode.LaunchContinued)
            {
                // Countdown finished, so the launch cinematic plays. Autoresolve data is computed
                // only for a successful launch, before RefreshButtonState reads it.
                sceneController.Stop();
                sceneController.ActivateCountdownCamera(false);

                bool success = IsLaunchSuccessful();

                if (success)
                {
                    SetAutoresolveData();
                }

                RefreshButtonState();

                // Start end cinematic
                runningMainCinematic = true;
                // Elapsed time restarts with each launch cinematic, so the short-skip test
                // measures only this playback.
                mainCinematicElapsed = 0f;

                astroController.DisableBlurBehind(true);
                
                SetTooltipInteractability(false);
                
                // The launch cinematic is set up for phase 0 and task 0, and its state follows the
                // rolled event. EndLaunchCinematics runs when it ends.
                CinematicData cinematicData = new CinematicData(CinematicSetup.ECategory.Launch, mission, 0, 0);
                cinematicData.launchState = success ? LaunchStateValidator.EType.Success : LaunchStateValidator.EType.Failure;

                sceneController.Setup(cinematicData, GetNextCinematicType(cinematicData, success), false);
                sceneController.Play(GetNextCinematicType(cinematicData, success), false, EndLaunchCinematics);
            }
            else if (mode == (int) Mode.LaunchReport)
            {
                // Report to part levelling. The controller cursor is reset, blur is removed and
                // PartLevellingSequence becomes the active tween.
                astroController.gameUI.ResetControllerUICursor();

                SetMode(Mode.LaunchPartLevelling);
                RefreshButtonState();
                
                astroController.DisableBlurBehind(false);
                
                SetTooltipInteractability(false);
                
                activeTween = PartLevellingSequence();
            }
            else if (mode == (int) Mode.LaunchPartLevelling)
            {
                // Part levelling is done, so the launch is resolved. A successful launch with a
                // payload continues into mission gameplay. A failure, or a success without a
                // payload, goes to mission results and then to the default context, adding crew
                // status when astronauts flew.
                bool success = IsLaunchSuccessful();
                OnLaunchResolved(success);

                AudioManager.Instance.Stop(AudioClipId.Ambience_BaseScreen);

                // The end reason is set on the mission object that OnLaunchResolved has just
                // re-fetched from the agency.
                if (!success)
                {
                    mission.endReason = new Mission.EndReason(Mission.EndReason.Type.LaunchFailure);
                }

                if (success && mission.Payload != null)
                {
                    SetMode(Mode.None);
                    AudioManager.Instance.Stop(AudioClipId.Music_Loop_Neutral);
                    astroController.clientViewer.EnterMissionGameplayContext(mission);
                }
                else
                {
                    astroController.clientViewer.EnterMissionResultsContext(mission, success, 0, () =>
                    {
                        AudioManager.Instance.Stop(AudioClipId.Music_Loop_Neutral);
                        AudioManager.Instance.Stop(AudioClipId.Music_Loop_Tense);
                        
                        astroController.clientViewer.EnterDefaultContext();
                        if (mission.AstronautCount > 0)
                        {
                            astroController.clientViewer.EnterCrewStatusContext(mission);
                        }
                    }, false);
                }
            }
        }

        /// <summary>
        /// Picks the success or failure launch cinematic for the vehicle size class. Unknown
        /// classes log an error and fall back to the small failure cinematic.
        /// </summary>
        private CinematicBinding.Type GetNextCinematicType(CinematicData cinematicData, bool success)
        {
            switch (launchRequirement)
            {
                case LaunchRequirementValidator.EType.Small: return success ? CinematicBinding.Type.Earth_Launch_Success_Small : CinematicBinding.Type.Earth_Launch_Failure_Small;
                case LaunchRequirementValidator.EType.Medium: return success ? CinematicBinding.Type.Earth_Launch_Success_Medium : CinematicBinding.Type.Earth_Launch_Failure_Medium;
                case LaunchRequirementValidator.EType.Large: return success ? CinematicBinding.Type.Earth_Launch_Success_Large : CinematicBinding.Type.Earth_Launch_Failure_Large;
                default:
                    Debug.LogError("[LaunchEventsScreen] We cannot accurately get the next launch type - please fix xoxoxo");
                    return CinematicBinding.Type.Earth_Launch_Failure_Small;
            }
        }

        /// <summary>
        /// Offers to abort and send the mission back to planning. It is ignored while a tween runs
        /// and in the None and LaunchReport modes. On confirm it sends a reschedule that keeps the
        /// mission's astronauts, training, launch turn and recommendation with plan state Editing,
        /// then opens mission control on the training step.
        /// </summary>
        private void AbortAndReschedule()
        {
            if (activeTween != null)
            {
                return;
            }

            if (mode == (int) Mode.None || mode == (int) Mode.LaunchReport)
            {
                return;
            }

            astroController.clientViewer.GetPopup<GenericPopupElement>(astroController.clientViewer.genericPopupPrefab).Setup
            (
                "Launch_Screen_Abort",
                "Launch_Screen_Abort_Message",
                false,
                new GenericPopupElement.Option("Launch_Screen_Abort_Cancel", UIAction.Navigate_Cancel, null),
                new GenericPopupElement.Option("Launch_Screen_Abort_Confirm", UIAction.Navigate_Additional_Action_1,
                    () =>
                    {
                        // Setting Mode.None first deactivates the screen's mode-bound actions
                        // before the context changes.
                        SetMode(Mode.None);
                        client.Send(
                            new NetMessages.MissionScheduleOrReschedule()
                            {
                                agency = agency,
                                missionGuid = mission.guid,
                                astronauts = mission.astronauts.Select(a => a.guid).ToArray(),
                                missionTraining = mission.missionTraining,
                                launchTurn = mission.launchTurn,
                                launchRecommendation = mission.launchRecommendation,
                                planState = Mission.EPlanState.Editing
                            },
                            false);
                        astroController.clientViewer.EnterMissionControl(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Training, null);

                        AudioManager.Instance.Stop(AudioClipId.Ambience_BaseScreen);
                        AudioManager.Instance.Stop(AudioClipId.Ambience_LaunchScreen);
                    }
                )
            );

            // Refreshes popups right after the new popup is set up, so it appears at once.
            astroController.gameUI.RefreshPopups();
        }

        /// <summary>
        /// Runs when the launch cinematic ends. It plays the outro, loops the success or failure
        /// audio, and moves to LaunchReport with the part cards built, then starts the report
        /// animation. After a skip, this work happens behind a blackout whose length depends on how
        /// far the cinematic had played.
        /// </summary>
        private void EndLaunchCinematics(bool skipped)
        {
            // A skipped cinematic may not have reached the point where the launchpad is shown, so
            // it is enabled explicitly.
            if (skipped)
            {
                sceneController.EnsureLaunchpadEnabled();
            }
            
            runningMainCinematic = false;

            AudioManager.Instance.Stop(AudioClipId.Ambience_BaseScreen);
            AudioClipId loopId = IsLaunchSuccessful() ? AudioClipId.Launch_Success_Loop : AudioClipId.Launch_Failure_Loop;

            // The report stage is built in this callback so that the skipped path can run it while
            // the screen is blacked out.
            Action callback = () =>
            {
                AudioManager.Instance.PlayIfNotPlaying(loopId);
                CinematicData nextCinematicData = new CinematicData(CinematicSetup.ECategory.Launch, mission, 0, 0, MissionStateValidator.EType.None, LaunchStateValidator.EType.None);
                sceneController.Setup(nextCinematicData, CinematicBinding.Type.Earth_Launch_Outro, false);
                sceneController.Play(CinematicBinding.Type.Earth_Launch_Outro);

                SetMode(Mode.LaunchReport);

                astroController.DisableBlurBehind(false);
            
                SetupEventsReport();
                RefreshButtonState();
            };

            if (skipped)
            {
                // For example, skipping after the scene's shortSkipTimeElapsed gives a 0.5 second
                // blackout with no failure cue. Skipping earlier gives 2 seconds, plus the failure
                // cue when the launch failed.
                bool shortSkip = mainCinematicElapsed >= sceneController.shortSkipTimeElapsed;

                Blackout.instance.Fade(true, () =>
                {
                    StartCoroutine(SkipLaunchCo(callback, LaunchReportTweens, shortSkip));
                });
            }
            else
            {
                callback();
                LaunchReportTweens();
            }
        }

        /// <summary>
        /// Builds the report behind the blackout, optionally plays the failure cue, waits, fades
        /// back in and only then starts the report tweens. The cards therefore animate in view and
        /// not during the fade.
        /// </summary>
        private IEnumerator SkipLaunchCo(Action callback, Action endCallback, bool shortSkip)
        {
            callback?.Invoke();
            if (!IsLaunchSuccessful() && !shortSkip)
            {
                AudioManager.Instance.Play(AudioClipId.Launch_Failure_Cue);
            }

            yield return new WaitForSeconds(shortSkip ? 0.5f : 2f);
            
            Blackout.instance.Fade(false);
            
            endCallback?.Invoke();
        }

        /// <summary>
        /// Every event type except LoseRocket and LoseRocketAndCrew counts as a successful launch.
        /// It relies on selectedEventId having been set by RefreshEvents.
        /// </summary>
        private bool IsLaunchSuccessful()
        {
            Mission.LaunchResult.LaunchEvent launchEvent = Sim.GetLaunchEvent(selectedEventId);
            return launchEvent.type != Mission.LaunchResult.LaunchEvent.Type.LoseRocket && launchEvent.type != Mission.LaunchResult.LaunchEvent.Type.LoseRocketAndCrew;
        }

        /// <summary>
        /// Crew are lost only for the LoseRocketAndCrew event type.
        /// </summary>
        private bool AreCrewLost()
        {
            Mission.LaunchResult.LaunchEvent launchEvent = Sim.GetLaunchEvent(selectedEventId);
            return launchEvent.type == Mission.LaunchResult.LaunchEvent.Type.LoseRocketAndCrew;
        }

        /// <summary>
        /// Reports the launch outcome. A failed launch also finishes the mission at once, with the
        /// current phase's rewards, the template's penalty and Mars readiness experience, and is
        /// marked fatal when the crew were lost.
        /// </summary>
        private void OnLaunchResolved(bool success)
        {
            SendAgencyLaunchMessage(success);

            if (!success)
            {
                MissionTemplate.MissionReward reward = mission.template.GetPhaseMissionRewards(mission.currentPhaseIndex);
                MissionTemplate.MissionPenalty penalty = mission.template.missionPenalty;

                client.Send(
                    new NetMessages.MissionFinish()
                    {
                        agency = agency,
                        missionGuid = mission.guid,
                        isFatal = !success && AreCrewLost(),
                        missionReward = reward,
                        missionPenalty = penalty,
                        marsReadinessExperience = mission.template.marsReadinessExperience,
                        success = false
                    },
                    warning: true
                );
            }
        }

        /// <summary>
        /// Sends a launch success or failure message carrying the conditions status and the
        /// selected event. It then replaces `mission` with the agency's mission that has the same
        /// guid, so later steps read the updated state. List.Find returns null if no mission
        /// matches.
        /// </summary>
        private void SendAgencyLaunchMessage(bool success)
        {
            if (success)
            {
                client.Send(
                    new NetMessages.MissionSucceedLaunch()
                    {
                        agency = agency,
                        missionGuid = mission.guid,
                        launchConditionsState = launchConditions.Status,
                        launchResult = new Mission.LaunchResult()
                        {
                            launchEvent = Sim.GetLaunchEvent(selectedEventId),
                            state = Mission.LaunchResult.State.Success
                        }
                    },
                    warning: true
                );
            }
            else
            {
                client.Send(
                    new NetMessages.MissionFailLaunch()
                    {
                        agency = agency,
                        missionGuid = mission.guid,
                        launchConditionsState = launchConditions.Status,
                        launchResult = new Mission.LaunchResult()
                        {
                            launchEvent = Sim.GetLaunchEvent(selectedEventId),
                            state = Mission.LaunchResult.State.Failure
                        }
                    },
                    warning: true
                );
            }

            mission = agency.missions.Find(x => x.guid == mission.guid);
        }

        AutoresolveMission IDataBinding<AutoresolveMission>.GetBinding()
        {
            return autoResolveRoll;
        }

        List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding()
        {
            return autoResolveRoll?.Modifiers;
        }

        /// <summary>
        /// Public Agency binding. It prefers the mission's own agency and falls back to the
        /// screen's agency when no mission is set.
        /// </summary>
        public Agency GetBinding()
        {
            if (mission != null)
            {
                return mission.agency;
            }
            return agency;
        }

        Vehicle IDataBinding<Vehicle>.GetBinding()
        {
            return mission?.vehicle;
        }

        LaunchConditions IDataBinding<LaunchConditions>.GetBinding()
        {
            return launchConditions;
        }

        Mission IDataBinding<Mission>.GetBinding()
        {
            return mission;
        }

        VehicleUpgrade IDataBinding<VehicleUpgrade>.GetBinding()
        {
            return vehicleUpgradeTooltipData;
        }

        /// <summary>
        /// The tutorial background uses the clear sky colour only in daytime launch conditions.
        /// Every other time of day uses the default colour.
        /// </summary>
        Color ITutorialBackground.GetBackgroundColor()
        {
            if (LaunchConditionsObject.TimeOfDay != LaunchConditionsObject.ETimeOfDay.Day)
            {
                return defaultTutorialColor;
            }
            else
            {
                return clearSkyTutorialColor;
            }
        }
    }
}
