/*
 * Runs the mission plan screen, which holds one overview toggle and one stage panel per state
 * mapping, plus an installation panel. Setup is the entry point: it stores the mission control
 * state, turns a null mission into the Hidden state, passes the mission to either the installation
 * panel or every stage panel, and then lays out one of two views. In the mission select view all
 * toggles are hidden; in the planning view tabs unlock in order as stages complete. Clicking a
 * planning tab calls back into SetMissionPlanningState with that tab's state. The screen also
 * supplies header and footer data, fades its content in on each Setup and plays an approval stamp
 * animation on request.
 */
using DG.Tweening;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using static Valrovel.Data;
using static Valrovel.Mission;
using System;
using Valrovel.Tutorial.Tooltips;

namespace Valrovel.View
{
    public class MissionPlanScreen : AstroViewElement, IHeaderData, IFooterData, IDataBinding<Mission>
    {
        [Header("Tabs & Tab Group")]
        [SerializeField] private TabGroup tabGroup = default;
        [SerializeField] private MissionPlanInstallations installations = default;
        /// <summary>
        /// Each entry pairs a tab toggle with its stage panel. Their order sets the step numbers
        /// and decides which stages gate the later ones.
        /// </summary>
        [SerializeField] private StateMapper[] stateMappers = new StateMapper[0];
        [SerializeField] private GameObject emptyState = default;
        [SerializeField] private AutoLocalise emptyStateText = default;

        public enum EState
        {
            Overview,
            Payload,
            Vehicle,
            Training,
            Installation,
            Hidden
        }

        [Serializable]
        private struct StateMapper
        {
            public MissionPlanOverviewToggle overviewToggle;
            [HideInInspector] public EState state;
            [HideInInspector] public Toggle toggle;
            [HideInInspector] public TextSetter stepNumberText;
            [HideInInspector] public GameObject toggleCompleteGameObject;
            public MissionPlanScreenElement screenElement;
        }

        private MissionControl.EState missionControlState;
        private Mission mission;

        private Tween tweenContents;
        private Tween tweenApprovalStamp;

        [Header("Tween Contents In")]
        [SerializeField] private CanvasGroup tweenContentsAlpha;
        [SerializeField] private float tweenContentsTime;
        /// <summary>
        /// Raised at the end of every SetMissionPlanningState call with the newly chosen state,
        /// including calls made by tab clicks.
        /// </summary>
        public static event Action<EState> onMissionPlanStateUpdated;

        [Serializable]
        public class ApprovalTweenData
        {
            [Header("Animate In")]
            public float timeFadeIn;
            [Space]
            public float zOffset;
            public Vector3 rotation;
            public float timeScaleIn;

            [Header("Pause")]
            public float timeHold;

            [Header("Animate Out")]
            public float timeOut;
        }
        [Header("Tween Approval Stamp")]
        public ApprovalTweenData approvalTimings;
        [SerializeField] private AutoLocalise stampText;
        [SerializeField] private CanvasGroup contentCanvasGroup;
        [SerializeField] private GameObject stampObject;
        [SerializeField] private CanvasGroup stampCanvasGroup;
        [SerializeField] private RectTransform stampRect;
        [SerializeField] private GameObject blockerObject;

        /// <summary>
        /// Set by Setup and by every planning state change, and read through MissionPlanState.
        /// </summary>
        private EState missionPlanState;

        public EState MissionPlanState { get { return missionPlanState; } }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            // initialise toggles
            foreach (StateMapper mapping in stateMappers)
            {
                // Toggles and panels are initialised with this screen as their owner before the
                // tab group is set up.
                mapping.overviewToggle.AstroInitialise(astroController, this);
                mapping.screenElement.AstroInitialise(astroController, this);
            }
            installations.AstroInitialise(astroController, this);
            tabGroup.Setup();

            // set up the tweens
            tweenContents = DOTween.Sequence();
            // Both tweens start as empty sequences, so the later null checks pass, and the stamp
            // and input blocker start hidden.
            tweenApprovalStamp = DOTween.Sequence();
            blockerObject.SetActive(false);
            stampObject.SetActive(false);
        }

        public void PrevTab()
        {
            tabGroup.SetActiveTabIndex();
            tabGroup.PreviousTab(false, true);
        }

        public void NextTab()
        {
            tabGroup.SetActiveTabIndex();
            tabGroup.NextTab(false, true);
        }

        public void Setup(MissionControl.EState missionControlState, Mission mission, EState missionPlanState = EState.Overview)
        {
            this.missionControlState = missionControlState;

            // if there's no mission then hide the mission plan completely...
            // it's likely that this screen is just stopping in to say hi omg! (not expected behaviour...)
            if (mission == null) missionPlanState = EState.Hidden;
            // A null mission always becomes Hidden. The layout methods use that state to show the
            // empty state and to skip stage checks that would read the mission.
            this.missionPlanState = missionPlanState;
            PersistentHeader.ForceRefresh();

            bool isInstallation = missionPlanState == EState.Installation;
            // Only the Installation state routes the mission to the installation panel. Every
            // other state, including Hidden, sends it to all stage panels.
            SetMission(mission, isInstallation);

            // select mission state
            if (missionControlState == MissionControl.EState.MissionSelect)
            {
                SetMissionSelectState(missionPlanState, isInstallation);
            }
            // plan mission state
            else
            {
                SetMissionPlanningState(missionPlanState);
            }

            AnimateContent();
        }

        private bool IsInstallation(Mission mission)
        {
            // edit installation mission only
            if (missionControlState == MissionControl.EState.MissionSelect)
                return false;

            // completed and requested missions are always editable
            if (mission.IsRequestMission || !mission.template.IsInstallationMission)
                return false;

            return client.simulation.IsAgencyInstallationStarted(agency, mission.template.installationId);
        }

        /// <summary>
        /// Whichever side is not chosen keeps the mission it had before. Tutorial popups are
        /// refreshed afterwards with the new mission.
        /// </summary>
        private void SetMission(Mission mission, bool isInstallation)
        {
            this.mission = mission;

            // plan installation state
            if (isInstallation)
            {
                installations.SetMission(mission);
            }
            // plan overview state
            else
            {
                foreach (StateMapper screenElement in stateMappers)
                {
                    screenElement.screenElement.SetMission(mission);
                }
            }

            RefreshTutorialPopups();
        }

        protected override Mission GetTutorialPopupMission() { return mission; }

        /// <summary>
        /// Forwards the confirm to every stage panel that is currently active and enabled.
        /// </summary>
        private void GamepadConfirmAction()
        {
            foreach (StateMapper screenElement in stateMappers)
            {
                if (screenElement.screenElement.isActiveAndEnabled)
                {
                    screenElement.screenElement.GamepadConfirmAction();
                }
            }
        }

        private void UpdateCallbacks(EState missionPlanState)
        {
        }

        /// <summary>
        /// Refresh with isHidden true deactivates every toggle, and only the panel whose toggle
        /// state equals the requested state is opened. The tab strip is turned off, and the empty
        /// text uses the mission select tag.
        /// </summary>
        private void SetMissionSelectState(EState missionPlanState, bool isInstallation)
        {
            // update toggles
            foreach (StateMapper mapping in stateMappers)
            {
                mapping.overviewToggle.Refresh(mission, true);
                mapping.screenElement.SetActive(mapping.overviewToggle.State == missionPlanState);
            }

            // update installations
            installations.SetActive(isInstallation);

            // update empty text state & footer button
            emptyStateText.tag = "MissionControl_MissionSelectInfo_Empty";
            emptyState.SetActive(missionPlanState == EState.Hidden);
            tabGroup.gameObject.SetActive(false);

            UpdateCallbacks(missionPlanState);
        }

        /// <summary>
        /// Walks the mappings in order and lets a tab be navigated only while every earlier tab is
        /// complete. Example with three stages, where the first is complete and the second is not:
        /// the first two are interactable, and the third is neither interactable nor shown as
        /// complete.
        /// </summary>
        private void SetMissionPlanningState(EState missionPlanState, bool refreshToggles = true)
        {
            this.missionPlanState = missionPlanState;

            int stepIndex = 0;
            // This is false when there is no mission, in Hidden or in Installation, which also
            // disables the tab strip and every toggle.
            bool canReattempt = mission != null && missionPlanState != EState.Hidden && (missionPlanState != EState.Installation);

            // update state
            emptyStateText.tag = "MissionControl_Plan_Empty";
            emptyState.SetActive(missionPlanState == EState.Hidden);
            tabGroup.gameObject.SetActive(canReattempt);
            installations.SetActive(missionPlanState == EState.Installation);

            // update toggle pane
            foreach (StateMapper mapping in stateMappers)
            {
                // hide if hidden mode or non-applicable task
                bool isStateHidden = false;

                // In Hidden the first test short-circuits, so mission.template is not read when
                // the mission is null. A hidden toggle uses up no step number, because the
                // decrement here and the increment at the end cancel out. Example: with the
                // payload second on a sounding rocket, the visible tabs get 0 and then 1.
                if (missionPlanState == EState.Hidden || (mapping.overviewToggle.State == EState.Payload && mission.template.IsSoundingRocking))
                {
                    isStateHidden = true;
                    --stepIndex;
                }

                // should this screen element be open
                bool isActive = mapping.overviewToggle.State == missionPlanState;

                // is it available to navigate?
                bool isInteractable = canReattempt;

                // is this section complete?
                bool isComplete = canReattempt && mapping.screenElement.IsStageComplete(mission);

                // Tab clicks rerun this method with refreshToggles false. Only the state, the
                // panels and the event change, and the toggles are not rebuilt from inside their
                // own listener.
                if (refreshToggles)
                {
                    mapping.overviewToggle.Refresh(mission, isStateHidden, isInteractable, isActive, isComplete, stepIndex, () =>
                    {
                        SetMissionPlanningState(mapping.overviewToggle.State, false);
                    });
                }

                mapping.screenElement.SetActive(isActive);

                // The first incomplete stage closes off every later stage, both for navigation and
                // for completion.
                if (!isComplete)
                {
                    canReattempt = false;
                }

                ++stepIndex; //Accounting for launch toggle
            }

            // The tab group is refreshed only when the toggles were rebuilt.
            if (refreshToggles) tabGroup.Refresh();

            // set up callbacks
            UpdateCallbacks(missionPlanState);
            onMissionPlanStateUpdated?.Invoke(missionPlanState);
        }

        #region IHeaderData
        /// <summary>
        /// Returns a localisation tag, flagged through localise, chosen by whether the screen is in
        /// mission select.
        /// </summary>
        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;
            if (missionControlState == MissionControl.EState.MissionSelect) return "MissionControl_MissionSelect_Title";
            return "MissionControl_MissionPlanning_Title";
        }

        bool IHeaderData.ShowResources()
        {
            return true;
        }
        #endregion //IHeaderData

        #region IFooterData
        System.Action IFooterData.BackAction()
        {
            // Uses the MissionControl back action when it is set; otherwise it returns to the
            // default context.
            return MissionControl.BackAction ?? clientViewer.EnterDefaultContext;
        }

        IFooterActionData IFooterData.ContinueAction()
        {
            // No continue action is offered, so the type's default value is returned.
            return default;
        }
        #endregion //IFooterData

        /// <summary>
        /// Killing the running fade first stops two fades from driving the same alpha. The content
        /// then restarts at alpha 0 and fades to 1 over tweenContentsTime.
        /// </summary>
        private void AnimateContent()
        {
            if (tweenContents != null)
            {
                tweenContents.Kill();
            }

            // fade in the content
            Sequence newTween = DOTween.Sequence();
            tweenContentsAlpha.alpha = 0;
            newTween.Append(tweenContentsAlpha.DOFade(1f, tweenContentsTime));

            tweenContents = newTween;
        }

        /// <summary>
        /// The callback runs straight away, before any of the animation plays, and the stamp sound
        /// starts at the same moment.
        /// </summary>
        public void TweenApprovalStamp(string localisation, Action callback)
        {
            stampText.tag = localisation;
            Sequence newTween = DOTween.Sequence();

            // Killing the previous sequence does not run its completion, so its FinishApprovalSeal
            // is skipped. The new sequence's onPlay resets the stamp instead.
            if (tweenApprovalStamp != null)
            {
                tweenApprovalStamp.Kill();
            }

            // execute immediate callback
            callback?.Invoke();
            AudioManager.Instance.Play(AudioClipId.SFX_ApprovedStamp);

            // fade in the stamp and content
            newTween.onPlay += StartApprovalSeal;
            // Joined tweens start together. The content fades to half, and the stamp fades in,
            // moves in from zOffset because of From, and rotates to the set rotation. This phase
            // lasts the longer of timeFadeIn and timeScaleIn.
            newTween.Join(contentCanvasGroup.DOFade(0.5f, approvalTimings.timeFadeIn).SetEase(Ease.InQuad));
            newTween.Join(stampCanvasGroup.DOFade(1f, approvalTimings.timeFadeIn).SetEase(Ease.InQuad));
            newTween.Join(stampRect.DOLocalMoveZ(approvalTimings.zOffset, approvalTimings.timeScaleIn).From().SetEase(Ease.InQuad));
            newTween.Join(stampRect.DOLocalRotate(approvalTimings.rotation, approvalTimings.timeScaleIn)).SetEase(Ease.InQuad);

            // hold the stamp
            newTween.Append(stampCanvasGroup.DOFade(1f, approvalTimings.timeHold));

            // fade it all out
            newTween.Append(contentCanvasGroup.DOFade(1f, approvalTimings.timeOut)).SetEase(Ease.OutQuad);
            // After a hold of timeHold, during which fading the already opaque stamp to 1 changes
            // nothing, the content returns to full alpha while the stamp fades out, both over
            // timeOut.
            newTween.Join(stampCanvasGroup.DOFade(0, approvalTimings.timeOut)).SetEase(Ease.OutQuad);
            // On completion the stamp and the input blocker are hidden again.
            newTween.onComplete += FinishApprovalSeal;

            tweenApprovalStamp = newTween;
        }

        /// <summary>
        /// Runs when the sequence starts playing. It shows the stamp and the blocker and resets
        /// alphas, rotation and z, so the content drops to 0 before rising to half and every stamp
        /// starts from the same pose.
        /// </summary>
        private void StartApprovalSeal()
        {
            stampObject.SetActive(true);
            blockerObject.SetActive(true);

            contentCanvasGroup.alpha = 0;
            stampCanvasGroup.alpha = 0;
            stampRect.localRotation = Quaternion.Euler(Vector3.zero);
            stampRect.DOLocalMoveZ(0, 0);
        }

        private void FinishApprovalSeal()
        {
            // disable
            stampObject.SetActive(false);
            blockerObject.SetActive(false);
        }

        #region IDataBinding
        /// <summary>
        /// Tooltips bound to the mission read the mission set by the last Setup.
        /// </summary>
        Mission Tutorial.Tooltips.IDataBinding<Mission>.GetBinding() { return mission; }
        #endregion //IDataBinding
    }
}
