/*
 * Shows the end-of-mission summary. Setup fills the progress, rewards, bonus, Mars readiness and
 * penalty panels for success or failure, then starts a chain of DOTween sequences. Phase progress
 * plays first; its completion starts either the milestone award popup or the reward animation, the
 * award hands over to the reward animation, and the reward animation's completion sets activeTween
 * to null. activeTween is therefore the marker of a running chain: while it is set, the continue
 * button and the skip action only speed the current sequence up fivefold. Once it is null,
 * continue sends the finish message, fades out and runs the onContinue callback.
 */
using Valrovel.Autoresolve;
using DG.Tweening;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.UI;
using TaskReward = Valrovel.Data.MissionTemplate.Phase.Task.TaskReward;

namespace Valrovel.View
{
    public class MissionSummary : AstroViewElement, IHeaderData, IFooterData
    {
        [Header("Header")]
        [SerializeField] private GameObject header;
        [SerializeField] private AutoLocalise missionNameText;

        [Header("Mission Progress")]
        [SerializeField] private AutoLocalise missionStatusText;
        [SerializeField] private AutoLocalise missionPhaseText;
        [SerializeField] private MissionSummaryPhaseProgress phaseProgress;

        [SerializeField] private RectTransform progressMoveTarget;
        [SerializeField] private CanvasGroup progressFadeTarget;
        /// <summary>
        /// The progress panel starts at moveYOrigin and rises to moveYTarget in AnimateRewards; the
        /// rewards panel is placed at moveXOrigin and slides to moveXTarget when bonuses or Mars
        /// readiness follow.
        /// </summary>
        [SerializeField] private float moveYOrigin;
        [SerializeField] private float moveYTarget;
        [SerializeField] private float moveXOrigin;

        [SerializeField] private float moveTime = 0.5f;
        [SerializeField] private Ease moveEase = Ease.InOutQuad;
        [Header("Mission Rewards & Penalties")]
        [SerializeField] private CanvasGroup contentGroup;
        [SerializeField] private MissionSummaryMissionRewards missionRewards;
        [SerializeField] private MissionSummaryCompletionBonuses completionBonuses;
        [SerializeField] private MissionSummaryMarsReadiness marsReadiness;
        [SerializeField] private MissionSummaryMissionPenalties missionPenalties;
        [SerializeField] private float moveXTarget = -420;

        [Header("Footer")]
        [SerializeField] private Button continueButton;
        [SerializeField] private AutoLocalise continueButtonText;

        [Header("Colours")]
        [SerializeField] private Color positiveColor;
        [SerializeField] private Color neutralColor;
        [SerializeField] private Color negativeColor;

        private System.Action onContinue;
        /// <summary>
        /// Current sequence of the chain; null once the reward animation has finished, which is
        /// what lets SkipOrContinue leave the screen.
        /// </summary>
        private Tween activeTween;
        private bool isPlayTest;
        private AutoresolveMission autoResolve;
        /// <summary>
        /// Running start time in seconds used to place steps in the sequences; passed by ref to the
        /// phase progress animation, which can change it.
        /// </summary>
        private float tweenDuration;
        private bool skippable;
        /// <summary>
        /// Stops a second continue press from sending the finish message twice; Setup clears it for
        /// the next run.
        /// </summary>
        private bool continuing;
        /// <summary>
        /// Set by the cleanup callback in ExitScreen; the blackout's readiness check waits on it.
        /// </summary>
        private bool cinematicsCleaned;

        /// <summary>
        /// Gets the associated <see cref="Mission"/>.
        /// </summary>
        public Mission Mission { get; private set; }

        /// <summary>
        /// Initialise called by controller.
        /// </summary>
        /// <param name="astroController">The <see cref="Controller"/> instance created for this element.</param>
        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);
            this.phaseProgress.Initialise(this);
            this.missionRewards.Initialise(this);
            this.completionBonuses.Initialise();
            this.marsReadiness.Initialise(this);

            // One button both skips and continues, chosen by whether the chain is still running.
            this.continueButton.onClick.AddListener(this.SkipOrContinue);

            this.SetAction(
                UIAction.Navigate_Additional_Action_1,
                () =>
                {
                    this.InvokeIfEnabled(this.continueButton, true);
                },
                0);

            // The skip action only speeds up the chain and can never leave the screen.
            this.SetAction(UIAction.Mission_Gameplay_Skip, this.SkipOnly, 0);
        }

        /// <summary>
        /// Setups the display, call every time this element is launched.
        /// </summary>
        /// <param name="mission">The finished <see cref="Mission"/>.</param>
        /// <param name="success">True if was successful.</param>
        /// <param name="turnsRemaining">The number of turns remaining after this <see cref="Mission"/> ended.</param>
        /// <param name="onContinue">Called once we exit the Summary screen.</param>
        /// <param name="taskRewards">Rewards to show if applicable</param>
        /// <param name="isPlayTest">True if run via playtest.</param>
        /// <param name="autoResolve">Use it to instantly resolve the mission in a random way when needed.</param>
        public void Setup(Mission mission, bool success, int turnsRemaining, System.Action onContinue, TaskReward[] taskRewards, bool isPlayTest, AutoresolveMission autoResolve = null)
        {
            var sim = this.astroController.simulation;

            this.onContinue = onContinue;
            this.Mission = mission;
            this.isPlayTest = isPlayTest;
            this.autoResolve = autoResolve;

            if (isPlayTest)
            {
                this.header.SetActive(true);
                this.missionNameText.tag = mission.LocalisationTag();
            }
            else
            {
                this.header.SetActive(false);
            }

            this.SetMissionStatusText(success);

            // currentPhaseIndex counts from zero, so the shown phase number adds one; index 0
            // shows phase 1.
            var nextPhase = this.Mission.currentPhaseIndex + 1;
            this.missionPhaseText.variables.Set("phase", nextPhase, "phaseName", this.Mission.PhaseLocalisationTag(this.Mission.currentPhaseIndex));

            this.phaseProgress.Prepare(this.agency, sim, this.Mission, success);

            // Success prepares rewards, bonuses and Mars readiness and hides penalties; failure
            // does the reverse, matching the branches AnimateRewards takes later.
            if (success)
            {
                this.missionRewards.Prepare(this.agency, sim, this.Mission, turnsRemaining);
                this.completionBonuses.Prepare(turnsRemaining, taskRewards);
                this.marsReadiness.Prepare(this.agency, sim, this.Mission);
                this.missionPenalties.Hide();
            }
            else
            {
                this.missionRewards.Hide();
                this.completionBonuses.Hide();
                this.marsReadiness.Hide();
                this.missionPenalties.Prepare(this.agency, sim, this.Mission);
            }

            // The button reads as skip while the chain runs; AnimateRewards switches it to
            // continue when it completes.
            this.continueButtonText.tag = "Mission_Summary_Skip";

            // Reset because the sequence builders place their steps from this running time.
            this.tweenDuration = 0f;
            this.activeTween = this.AnimatePhaseProgress(success, turnsRemaining, taskRewards);
            this.activeTween.timeScale = 1f;

            // Cleared so the continue path works again on this run after a previous summary used
            // it.
            this.continuing = false;
        }

        #region Animations

        /// <summary>
        /// First step of the chain: snaps the progress panel to its start height at double scale
        /// and fully transparent, scales and fades it in over 0.25 s from 0.05 s, then plays phase
        /// progress from 0.5 s.
        /// </summary>
        private Tween AnimatePhaseProgress(bool success, int turnsRemaining, TaskReward[] taskRewards)
        {
            var sequence = DOTween.Sequence();

            // Animate setup:
            sequence.Insert(0, this.progressMoveTarget.DOAnchorPosY(this.moveYOrigin, 0f));
            sequence.Insert(0, this.progressMoveTarget.DOScale(2f, 0f));
            sequence.Insert(0, this.progressFadeTarget.DOFade(0f, 0f));

            // Animate in:
            sequence.Insert(0.05f, this.progressMoveTarget.DOScale(1f, 0.25f));
            sequence.Insert(0.05f, this.progressFadeTarget.DOFade(1f, 0.25f));

            // Animate phase progress:
            this.tweenDuration = 0.75f;
            // Starts at 0.75 and goes by ref, so the phase progress animation can read and change
            // the running time.
            sequence.Insert(0.5f, this.phaseProgress.Animate(success, ref this.tweenDuration));

            // Only a successful last phase whose milestone the agency has not yet completed gets
            // the award popup; otherwise rewards follow directly. Each new sequence starts at
            // normal speed, so a skip only shortens the step it was pressed in.
            sequence.onComplete += () =>
            {
                if (success && this.Mission.IsLastPhase && !this.astroController.simulation.HasAgencyCompletedMilestone(this.agency, this.Mission.template.id))
                {
                    Debug.Log("Completed: Phase Progress. Starting: AnimateMilestoneAward");
                    this.activeTween.timeScale = 1f;
                    this.activeTween = this.AnimateMilestoneAward(true, turnsRemaining, taskRewards);
                }
                else
                {
                    Debug.Log("Completed: Phase Progress. Starting: AnimateRewards");
                    this.activeTween.timeScale = 1f;
                    this.activeTween = this.AnimateRewards(success, turnsRemaining, taskRewards);
                }
            };

            // Every sequence in the chain marks itself skippable when built.
            this.skippable = true;
            return sequence;
        }

        /// <summary>
        /// Fades the summary content out, refreshes popups at 0.2 s, plays the award popup from 0.2
        /// s, closes it at 0.2 s plus its length and fades content back in 0.1 s later; a 3 s popup
        /// closes at 3.2 s and content returns from 3.3 s to 3.5 s.
        /// </summary>
        private Tween AnimateMilestoneAward(bool success, int turnsRemaining, TaskReward[] taskRewards)
        {
            var sequence = DOTween.Sequence();
            var popup = clientViewer.GetPopup<MilestoneAwardPopupElement>(clientViewer.milestoneAwardPopup, false, true);

            popup.Setup(
                this.agency,
                this.Mission,
                this.missionRewards.GetMilestoneRewardDelta(),
                null,
                null);
            // Skip requests from the popup speed up this sequence; the handler is removed again
            // when the popup closes.
            popup.OnSkipRequested += this.SkipOnly;

            // The popup builds its tween and reports its length, which places the close and
            // fade-in steps below.
            Tween popupTween = popup.Animate(sequence, out var tweenDuration);

            // Animate away:
            sequence.Insert(0.0f, this.contentGroup.DOFade(0f, 0.2f));
            sequence.InsertCallback(0.2f, () => this.astroController.gameUI.RefreshPopups(true, true));
            sequence.Insert(0.2f, popupTween);

            // Close the popup when done:
            sequence.InsertCallback(
                0.2f + tweenDuration,
                () =>
                {
                    // Guards against a popup that no longer exists by the time the close step
                    // runs.
                    if (popup != null)
                    {
                        popup.Close(false, null);
                        popup.OnSkipRequested -= this.SkipOnly;
                    }
                });

            // Animate back in:
            sequence.Insert(0.3f + tweenDuration, this.contentGroup.DOFade(1f, 0.2f));

            // Goto the next tween sequence:
            sequence.onComplete += () =>
            {
                Debug.Log("Completed: Milestone Award. Starting: AnimateRewards");
                this.activeTween.timeScale = 1f;
                this.activeTween = this.AnimateRewards(success, turnsRemaining, taskRewards);
            };

            this.skippable = true;
            sequence.timeScale = 1f;
            return sequence;
        }

        /// <summary>
        /// Last step of the chain; its completion clears activeTween and changes the button to
        /// continue.
        /// </summary>
        private Tween AnimateRewards(bool success, int turnsRemaining, TaskReward[] taskRewards)
        {
            var sim = this.astroController.simulation;
            var sequence = DOTween.Sequence();

            // Animate Rewards container up:
            this.tweenDuration = 0f;
            // The progress panel rises to moveYTarget over moveTime from the start of this
            // sequence.
            sequence.Insert(this.tweenDuration, this.progressMoveTarget.DOAnchorPosY(this.moveYTarget, this.moveTime).SetEase(this.moveEase));

            if (success)
            {
                // Animate Rewards container to left:
                sequence.Insert(this.tweenDuration, ((RectTransform)this.missionRewards.transform).DOAnchorPosX(this.moveXOrigin, 0f));

                // Animate in Rewards:
                sequence.Insert(this.tweenDuration + (this.moveTime / 2), this.missionRewards.AnimateIn());

                // Animate rewards amounts change:
                sequence.Insert(this.tweenDuration + 0.5f, this.missionRewards.AnimateRewardsChange(this.agency, sim, this.Mission, turnsRemaining, out var resourceAnimationLength));
                // The amounts start at 0.5 s, so the next step begins 1 s after they end; with a 2
                // s amount animation they run from 0.5 s to 2.5 s and the next step starts at 3.5
                // s.
                this.tweenDuration += resourceAnimationLength + 1.5f;

                // Animate Task/Bonus info
                bool animatedToMove = false;

                // Completion bonuses play only for a phase that is not the last, with at least one
                // task reward and turns left; the rewards panel slides aside first. With moveTime
                // 0.5 and a start at 3.5 s, the slide runs to 4 s, bonuses fade in from 4.5 s and
                // the time moves on to 6 s.
                if (taskRewards != null && taskRewards.Length > 0 && turnsRemaining > 0 && !this.Mission.IsLastPhase)
                {
                    // MoveBack up Mission Rewards container:
                    sequence.Insert(this.tweenDuration, ((RectTransform)this.missionRewards.transform).DOAnchorPosX(this.moveXTarget, this.moveTime).SetEase(this.moveEase));
                    animatedToMove = true;
                    this.tweenDuration += this.moveTime + 0.5f;

                    // Animate in task reward info container:
                    sequence.Insert(this.tweenDuration, this.completionBonuses.Animate());
                    this.tweenDuration += this.moveTime + 1f;
                }

                // Mars readiness plays only on the last phase, with positive readiness experience,
                // once Mars preparation is unlocked; since one branch needs the last phase and the
                // other excludes it, at most one of the two panels plays in a run.
                if (sim.HasAgencyUnlockedMarsPreparation(this.agency) && this.Mission.template.marsReadinessExperience.value > 0 && this.Mission.IsLastPhase)
                {
                    if (!animatedToMove)
                    {
                        sequence.Insert(this.tweenDuration, ((RectTransform)this.missionRewards.transform).DOAnchorPosX(this.moveXTarget, this.moveTime).SetEase(this.moveEase));
                        this.tweenDuration += this.moveTime + 0.5f;
                    }

                    sequence.Insert(this.tweenDuration, this.marsReadiness.Animate());
                    this.tweenDuration += this.moveTime + 1f;
                }
            }
            else
            {
                // On failure only the penalties appear, after the panel has finished rising.
                sequence.Insert(this.tweenDuration + this.moveTime, this.missionPenalties.AnimateIn());
            }

            // Clearing activeTween ends the chain, so from now on SkipOrContinue leaves the screen
            // instead of skipping.
            sequence.onComplete += () =>
            {
                Debug.Log("Completed: AnimateRewards. Nullifying activeTween");

                // Tell external flows that the animate is finished:
                this.activeTween = null;

                this.continueButtonText.tag = "Mission_Summary_Continue";
            };

            this.skippable = true;
            sequence.timeScale = 1f;
            return sequence;
        }
        #endregion

        /// <summary>
        /// Success on the last phase reads as mission success, on an earlier phase as phase
        /// complete; failure uses the negative colour.
        /// </summary>
        private void SetMissionStatusText(bool success)
        {
            if (success)
            {
                this.missionStatusText.tag = this.Mission.IsLastPhase ? "Mission_Summary_Success" : "Mission_Summary_Phase";
                this.missionStatusText.color = this.positiveColor;
            }
            else
            {
                this.missionStatusText.tag = "Mission_Summary_Failure";
                this.missionStatusText.color = this.negativeColor;
            }
        }

        /// <summary>
        /// Speeds the current sequence up to five times; does nothing once the chain has ended.
        /// </summary>
        private void SkipOnly()
        {
            if (this.activeTween != null && this.skippable)
            {
                this.activeTween.timeScale = 5f;
            }
        }

        /// <summary>
        /// While the chain runs this only speeds it up; after that the first press sends the finish
        /// message when the launch did not fail and this is not a playtest, then fades out.
        /// </summary>
        private void SkipOrContinue()
        {
            if (this.activeTween != null)
            {
                if (this.skippable)
                {
                    this.activeTween.timeScale = 5f;
                }

                return;
            }

            if (this.continuing)
                return;

            // Set before sending so a repeat press during the fade returns early.
            this.continuing = true;

            // send network message if not playtest
            if (this.Mission.launchResult.state != Mission.LaunchResult.State.Failure &&
                !this.isPlayTest &&
                this.client != null)
            {
                // With no payload or no phases a success finish message is built here; otherwise
                // the autoresolve, if given, or the gameplay screen's mission sim sends it.
                if (this.Mission.Payload == null || this.Mission.template.phases.Length == 0)
                {
                    client.Send(
                        new NetMessages.MissionFinish()
                        {
                            agency = this.client.agency,
                            missionGuid = this.Mission.guid,
                            isFatal = false,
                            missionPenalty = this.Mission.template.missionPenalty,
                            marsReadinessExperience = this.Mission.template.marsReadinessExperience,
                            isMarsPreparationMission = this.client.simulation.HasAgencyUnlockedMarsPreparation(this.agency) && this.Mission.template.isMarsPreparationMission,
                            success = true
                        },
                        true);
                }
                else if (this.autoResolve != null)
                {
                    this.autoResolve.Send(this.client, this.Mission);
                }
                else
                {
                    ClientViewer.GetViewElement<MissionGameplayScreen>().MissionSim.SendMissionFinishMessage();
                }
            }

            // The callbacks run the exit, report ready once cinematics are cleaned up and no save
            // is in progress, and then call onContinue, or enter the title context when none was
            // given.
            Blackout.instance.FadeInOut(
                () => { this.ExitScreen(this.Mission.IsSuccess); },
                () => { return this.cinematicsCleaned && !(Saves.State == Saves.EState.Saving); },
                () =>
                {
                    if (this.onContinue != null)
                    {
                        this.onContinue();
                    }
                    else
                    {
                        this.clientViewer.EnterTitleContext();
                    }
                });
        }

        /// <summary>
        /// autosave is the mission's success, so only a successful mission autosaves, and only
        /// after cinematic cleanup has finished.
        /// </summary>
        private void ExitScreen(bool autosave)
        {
            // Cleared before cleanup starts so the blackout waits for this cleanup's callback and
            // not an earlier one.
            this.cinematicsCleaned = false;
            this.clientViewer.CleanupCinematics(
                () =>
                {
                    this.cinematicsCleaned = true;

                    if (autosave)
                    {
                        this.StartCoroutine(this.clientViewer.DoAutosave());
                    }
                }, true);
        }

        /// <summary>
        /// Gets positive colour.
        /// </summary>
        public Color GetPositiveColor()
        {
            return this.positiveColor;
        }

        /// <summary>
        /// Gets neutral color.
        /// </summary>
        public Color GetNeutralColor()
        {
            return this.neutralColor;
        }

        /// <summary>
        /// Gets negative colour.
        /// </summary>
        public Color GetNegativeColor()
        {
            return this.negativeColor;
        }

        /// <summary>
        /// The global action to execute when back is pressed/clicked.
        /// </summary>
        /// <returns>The global back action or null to disable.</returns>
        System.Action IFooterData.BackAction()
        {
            // No back action, so the screen can only be left through continue.
            return null;
        }
        /// <summary>
        /// The <see cref="IFooterActionData"/> to use for the continue button.
        /// </summary>
        /// <returns>The footer action data or null to hide.</returns>
        IFooterActionData IFooterData.ContinueAction()
        {
            // The default value is null, which hides the footer continue action; this screen uses
            // its own continue button.
            return default;
        }

        /// <summary>
        /// The text for this header.
        /// </summary>
        /// <param name="localise">True if the string should be localised.</param>
        /// <returns>The text for this header.</returns>
        string IHeaderData.GetTitle(out bool localise)
        {
            localise = true;

            // The header title is the mission's localisation tag, so it is always localised.
            return this.Mission.LocalisationTag();
        }

        /// <summary>
        /// Whether to show resources or not.
        /// </summary>
        public bool ShowResources()
        {
            return true;
        }
    }
}
