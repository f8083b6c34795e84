/*
 * Drives the mission sidebar. It picks which group of sidebar elements to show from the mission's
 * planning progress, runs a fade-in when the mission or the Mission Control state changes, and
 * offers auto-resolve for launched missions that need attention. Setup passes the mission to every
 * state element and then refreshes the state. SetState switches the mapped elements and
 * reconfigures the shared confirm button and its input action. Auto-resolve moves through an
 * optional confirmation popup, an optional cinematic and then the mission results context. The
 * roll is kept in a field so data bindings and the results screen can read it.
 */
using System;
using System.Collections.Generic;
using Valrovel;
using Valrovel.Autoresolve;
using Valrovel.Model.Modifiers;
using Valrovel.TechTrees.Runtime;
using Valrovel.Tutorial.Tooltips;
using Valrovel.View.Cinematics;
using static Valrovel.Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionSidebarScreen : AstroViewElement, IDataBinding<AutoresolveMission>, IDataBinding<List<ValueModifier>>
    {
        public enum EState
        {
            ResearchRequired,
            ToDo,
            LaunchInfo,
            PostLaunch,
            Installation,
        }
        
        // State-based components.
        [SerializeField] private MissionSidebarScreen.StateMapper[] stateMappers = new MissionSidebarScreen.StateMapper[0];
        [SerializeField] private MissionSidebarLaunchButton confirmButton;
        
        // Other.
        private Sequence tweenSequenceContent;

        [Header("Schedule")] [SerializeField] private Button scheduleButton;

        [Header("Auto Resolve")]
        [SerializeField] private Button autoResolveButton;
        [SerializeField] private AutoLocalise autoResolveText;

        [Header("Tween Contents In")]
        [SerializeField] private CanvasGroup tweenContentsAlpha;
        [SerializeField] private RectTransform tweenContentsRect;
        [SerializeField] private float tweenContentsFadeTime;
        [SerializeField] private float tweenContentsMoveTime;
        [SerializeField] private Vector2 moveFromAnchorMaxPos;
        [SerializeField] private Vector2 moveFromAnchorMinPos;

        /// <summary>
        /// Rebuilt on every Setup. It is null whenever auto-resolve is not offered, and Autoresolve
        /// relies on that.
        /// </summary>
        private AutoresolveMission autoResolveRoll;
        private MissionControl.EState missionControlState;
        private Mission mission;

        private MissionSidebarScreen.EState missionSidebarState;

        

        /// <summary>
        /// The confirm button and every state element are initialised with this screen as their
        /// owner. RefreshState is subscribed to the mission plan's state-change event, so plan
        /// changes re-run state selection without a new Setup.
        /// </summary>
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            // The schedule button is optional. The auto-resolve and confirm buttons are assumed to
            // be assigned.
            if (scheduleButton)
            {
                scheduleButton.onClick.AddListener(ExpandSchedule);
            }

            autoResolveButton.onClick.AddListener(Autoresolve);
            confirmButton.AstroInitialise(astroController, this);
            foreach (MissionSidebarScreen.StateMapper stateMapper in this.stateMappers)
            {
                stateMapper.screenElement.AstroInitialise(astroController, this);
            }
            MissionPlanScreen.onMissionPlanStateUpdated += RefreshState;
            tweenSequenceContent = DOTween.Sequence();
        }

        /// <summary>
        /// A null mission only hides the sidebar; the stored mission and state keep their previous
        /// values.
        /// </summary>
        public void Setup(MissionControl.EState missionControlState, Mission mission, MissionPlanScreen.EState missionPlanState = MissionPlanScreen.EState.Overview)
        {
            gameObject.SetActive(mission != null);
            if (mission == null)
            {
                return;
            }

            // Both changes are measured before the fields are overwritten. Calling Setup again
            // with the same mission and control state skips the fade-in.
            bool missionControlStateIsUpdated = this.missionControlState != missionControlState;
            bool missionIsUpdated = this.mission != mission;

            this.missionControlState = missionControlState;
            this.mission = mission;
            foreach (MissionSidebarScreen.StateMapper stateMapper in this.stateMappers)
            {
                // Every mapped element receives the mission, including those about to be hidden,
                // so switching state later shows current data.
                stateMapper.screenElement.SetMission(mission);
            }

            RefreshState(missionPlanState);

            if (missionControlStateIsUpdated || missionIsUpdated)
            {
                // Run the UI tween on entering PlannedMissions or EditMission.
                
                TweenContent();
            }
            
            // Autoresolve control.
            autoResolveRoll = GetAutoResolveRoll(mission);
            if (autoResolveRoll != null)
            {
                autoResolveText.variables.Set("value", autoResolveRoll.TotalSuccessChance);
                autoResolveButton.gameObject.SetActive(true);
            }
            else
            {
                autoResolveButton.gameObject.SetActive(false);
            }
            
            // Set mission control start up buttons if active.
            ClearAction(UIAction.Navigate_Additional_Action_1);
            if (confirmButton.IsInteractable())
            {
                SetAction(UIAction.Navigate_Additional_Action_1, () =>
                {
                    confirmButton.Continue(true);
                });
            }
        }

        protected override Mission GetTutorialPopupMission()
        {
            return mission;
        }

        private void RefreshState(MissionPlanScreen.EState missionPlanState)
        {
            missionSidebarState = GetState(missionPlanState);
            SetState(missionSidebarState);
        }
        
        private MissionSidebarScreen.EState GetState(MissionPlanScreen.EState missionPlanState)
        {
            Mission editingMission = null;
            if (mission != null)
            {
                editingMission = agency.missions.Find(x => x.guid == mission.guid);
            }             

            if (editingMission != null && missionControlState == MissionControl.EState.PlannedMissions)
            {
                if (MissionControl.MissionPlan.MissionPlanState == MissionPlanScreen.EState.Installation)
                {
                    return MissionSidebarScreen.EState.Installation;
                }

                if (editingMission.currentPhaseIndex > 0)
                {
                    return MissionSidebarScreen.EState.PostLaunch;
                }

                if (MissionControl.MissionPlan.MissionPlanState == MissionPlanScreen.EState.Training || (editingMission != null && editingMission.isScheduled))
                {
                    return MissionSidebarScreen.EState.LaunchInfo;
                }

                return MissionSidebarScreen.EState.ToDo;
            }
            else
            {
                return MissionSidebarScreen.EState.ResearchRequired;
            }
        }

        /// <summary>
        /// Gives false in MissionSelect, for request missions and for templates that are not
        /// installation missions. Otherwise it returns whether the simulation reports that the
        /// agency has started the template's installation.
        /// </summary>
        private bool IsInstallation(Mission mission)
        {
            if (missionControlState == MissionControl.EState.MissionSelect)
            {
                return false;
            }
            
            if (mission.IsRequestMission)
            {
                return false;
            }

            if (!mission.template.IsInstallationMission)
            {
                return false;
            }
            
            return client.simulation.IsAgencyInstallationStarted(agency, mission.template.installationId);
        }
        
        public void SetState(MissionSidebarScreen.EState state)
        {
            missionSidebarState = state;
            
            // Several mappers may share a state, and all of them are shown together. Associated
            // objects follow their element's visibility.
            foreach (MissionSidebarScreen.StateMapper mapper in stateMappers)
            {
                bool isActive = mapper.state == state;
                mapper.screenElement.SetActive(isActive);
                if (mapper.associatedObjects != null)
                {
                    foreach (GameObject gameObject in mapper.associatedObjects)
                    {
                        gameObject.SetActive(isActive);
                    }
                }
            }
            
            // Set mission control start up buttons if active.
            ClearAction(UIAction.Navigate_Additional_Action_1);
            confirmButton.Setup(missionControlState, mission, state);
            if (confirmButton.IsInteractable())
            {
                SetAction(UIAction.Navigate_Additional_Action_1, () =>
                {
                    confirmButton.Continue(true);
                });
            }
        }

        public void TryContinue()
        {
            confirmButton.Continue(false);
        }
        
        /// <summary>
        /// The content is set transparent and any earlier tweens in the sequence are forced to
        /// their end. A fade from 0 to 1 over tweenContentsFadeTime is then inserted at the start
        /// of the sequence.
        /// </summary>
        private void TweenContent()
        {            
            tweenContentsAlpha.alpha = 0;
            tweenSequenceContent.Complete();
            tweenSequenceContent.Insert(0, tweenContentsAlpha.DOFade(1f, tweenContentsFadeTime));
        }

        /// <summary>
        /// No roll is made for a mission still at phase 0 (not yet launched), for templates without
        /// phases, in MissionSelect, when the mission does not require attention, or when the
        /// simulation disallows auto-resolve. Otherwise a new roll is built using the launch event
        /// of the mission's launch result, if there is one.
        /// </summary>
        private AutoresolveMission GetAutoResolveRoll(Mission mission)
        {
            if (mission == null || !astroController.simulation.CanAgencyAutoResolveMission(mission) ||
                mission.template.PhaseCount == 0 || mission.currentPhaseIndex == 0 ||
                missionControlState == MissionControl.EState.MissionSelect || !mission.RequiresAttention)
            {
                return null;
            }

            return new AutoresolveMission(agency, astroController.simulation, mission, (mission?.launchResult?.launchEvent));
        }
        
        private void ExpandSchedule()
        {
            MissionScheduleScreen.Open(mission, missionControlState);
        }

        private void Autoresolve()
        {
            if (autoResolveRoll == null)
            {
                return;
            }

            // The popup appears only while the general auto-resolve warning setting is on. Turning
            // its toggle on stores the opposite value, which switches the warning off.
            if (Controller.Instance != null && Controller.Instance.settings != null && Controller.Instance.settings.general.autoResolveWarning)
            {
                ClientViewer clientViewer = astroController.clientViewer;
                clientViewer.GetPopup<GenericPopupElement>(clientViewer.genericPopupPrefab, true, true).Setup("Autoresolve_ConfirmPopup_Header", "Autoresolve_ConfirmPopup_Description", false,
                    new GenericPopupElement.PopupToggleField("Autoresolve_Toggle_Message", UIAction.Navigate_Additional_Action_2, isOn =>
                    {
                        astroController.settings.SetAutoResolveWarning(!isOn);
                    }), new GenericPopupElement.Option("Autoresolve_ConfirmPopup_Cancel", UIAction.Navigate_Cancel), new GenericPopupElement.Option("Autoresolve_ConfirmPopup_Confirm", UIAction.Navigate_Additional_Action_1, ConfirmAutoResolve));
            }
            else
            {
                ConfirmAutoResolve();
            }
        }

        /// <summary>
        /// The roll's mission data is updated before the current phase is read. The phase index,
        /// the last-task flag and the current phase's final task are captured in locals for the
        /// delayed callbacks. For example, with PhaseCount 3 and currentPhaseIndex 2, isLastPhase
        /// is true.
        /// </summary>
        private void ConfirmAutoResolve()
        {
            astroController.scenes.GetController<SolarSystemScene>().SolarSystemMusic.Stop();
            autoResolveRoll.UpdateMissionData();

            int currentPhaseIndex = mission.currentPhaseIndex;
            MissionTemplate.Phase currentPhase = mission.currentPhase;
            bool isLastPhase = currentPhaseIndex == mission.template.PhaseCount - 1;
            // The cinematics and background come from the last task of the current phase.
            int currentTaskIndex = currentPhase.tasks.Length - 1;
            MissionTemplate.Phase.Task phaseTask = currentPhase.tasks[currentTaskIndex];

            astroController.clientViewer.EnterEmptyContext();
            
            if (autoResolveRoll.Result == AutoresolveMission.EResult.Failure)
            {
                AudioManager.Instance.Play(AudioClipId.Music_MissionFailure);
                // Without a failure cinematic the results appear right away. With one, it plays
                // behind a 0.4 blackout fade and the results follow when it ends.
                if (phaseTask.cinematicFailureSequence.Length > 0)
                {
                    Blackout.instance.FadeInOut(0.4f, () =>
                    {
                        CinematicSequence sequence = CinematicSequence.CreateFromMission(mission, phaseTask.cinematicFailureSequence, 
                            currentPhaseIndex, currentTaskIndex, MissionStateValidator.EType.Failure, LaunchStateValidator.EType.Success);
                        astroController.clientViewer.PlayCinematicSequence(sequence, cinematicSetup =>
                        {
                            bool setInactiveOnFinish = cinematicSetup != null && cinematicSetup.SetInactiveOnFinish;
                            EnterMissionSummary(false, isLastPhase, setInactiveOnFinish);
                        });
                    });
                    return;
                }
                
                EnterMissionSummary(false, isLastPhase);
            }
            else // Success
            {
                AudioManager.Instance.Play(AudioClipId.Music_MissionSuccess);
                if (phaseTask.cinematicSuccessSequence.Length > 0)
                {
                    Blackout.instance.FadeInOut(() =>
                    {
                        // Both flags are cleared before loading, so the condition passed to
                        // FadeInOut reads false until something sets both flags again.
                        MissionGameplayScene.payloadLoadedFlag = false;
                        MissionGameplayScene.backgroundLoadedFlag = false;
                        astroController.scenes.LoadAndSwitch<MissionGameplayScene>("MissionGameplayScene", (scene) =>
                        {
                            // The current task may override the payload model name. Otherwise the
                            // payload's own model is used.
                            if (mission.currentTask.TryGetPayloadModelNameOverride(mission.Payload.modelName, out var payloadModelName))
                            {
                                scene.SetPayload(mission.Payload, false, payloadModelName);
                            }
                            else
                            {
                                scene.SetPayload(mission.Payload, false, mission.Payload.modelName);
                            }
                            scene.SetMissionBackground(phaseTask.backgroundId);
                            scene.SetMissionBackgroundElements(astroController.simulation, mission, mission.vehicle);
                        }, false, true);
                        
                        CinematicSequence sequence = CinematicSequence.CreateFromMission(mission, phaseTask.cinematicSuccessSequence, 
                            currentPhaseIndex, currentTaskIndex, MissionStateValidator.EType.Success, LaunchStateValidator.EType.Success);
                        astroController.clientViewer.PlayCinematicSequence(sequence, cinematicSetup =>
                        {
                            bool setInactiveOnFinish = cinematicSetup != null && cinematicSetup.SetInactiveOnFinish;
                            EnterMissionSummary(true, isLastPhase, setInactiveOnFinish);
                        }, (sceneController, cinematicSetup) =>
                        {
                            // Only milestone and generic success bindings get the gameplay scene's
                            // render-texture cameras bound to the cinematic scene.
                            if (sceneController != null && cinematicSetup != null)
                            {
                                if (cinematicSetup.Type == CinematicBinding.Type.MissionControl_Success_Milestone
                                    || cinematicSetup.Type == CinematicBinding.Type.MissionControl_Success_Generic)
                                {
                                    MissionGameplayScene gameplayScene = astroController.scenes.GetController<MissionGameplayScene>();
                                    ((MissionControlCinematicScene)sceneController).BindCameras(gameplayScene.RenderTextureCameras);
                                }
                            }
                        });
                    }, () => MissionGameplayScene.backgroundLoadedFlag && MissionGameplayScene.payloadLoadedFlag);
                    return;
                }

                EnterMissionSummary(true, isLastPhase);
            }
        }

        /// <summary>
        /// The onContinue callback tears down the cinematic scene and then picks the next context.
        /// The final Mars mission succeeding on its last phase opens the game summary and then crew
        /// status. A crewed mission that failed, or that finished its last phase, opens crew
        /// status. Every other case returns to the default context.
        /// </summary>
        private void EnterMissionSummary(bool success, bool isLastPhase, bool enterDefaultScene = false)
        {
            ClientViewer clientViewer = astroController.clientViewer;
            // Copied into a local so the callback still refers to this mission even if Setup later
            // replaces the field.
            Mission mission = this.mission;
            int spinnerLevelChange = 0;
            Action onContinue = () =>
            {
                MissionControlCinematicScene cinematicScene = astroController.scenes.GetController<MissionControlCinematicScene>();
                cinematicScene.UnbindCameras();
                astroController.scenes.Unload(cinematicScene);
                
                if (mission.template.IsFinalMarsMission & isLastPhase & success)
                {
                    astroController.clientViewer.EnterGameSummaryContext(mission, false, () =>
                    {
                        astroController.clientViewer.EnterCrewStatusContext(mission);
                    });
                    return;
                }
                else
                {
                    if (isLastPhase || !success)
                    {
                        if (mission.AstronautCount > 0)
                        {
                            astroController.clientViewer.EnterCrewStatusContext(mission);
                            return;
                        }
                    }
                }
                
                astroController.clientViewer.EnterDefaultContext();
            };
            bool isContinueActionAllowed = false;
            AutoresolveMission autoResolveMission = autoResolveRoll;
            clientViewer.EnterMissionResultsContext(mission, success, spinnerLevelChange, onContinue, isContinueActionAllowed, null, enterDefaultScene, autoResolveMission);
        }
        
        AutoresolveMission IDataBinding<AutoresolveMission>.GetBinding()
        {
            return autoResolveRoll;
        }

        List<ValueModifier> IDataBinding<List<ValueModifier>>.GetBinding()
        {
            // Null when no roll exists.
            return autoResolveRoll?.Modifiers;
        }

        [Serializable]
        private struct StateMapper
        {
            public MissionSidebarScreen.EState state;
            public MissionSidebarScreenElement screenElement;
            public GameObject[] associatedObjects;
        }
    }
}
