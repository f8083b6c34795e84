/*
 * Screen shown after a task. Setup fills in the mission name, phase line and task name, prepares
 * the next-task panel and starts an intro sequence. While the sequence runs, the continue button
 * reads as skip and speeds the sequence up to five times. When the sequence completes, activeTween
 * is cleared and the label changes to continue. The next press then fades through a blackout into
 * the onContinue callback. The header gets the mission title, and the footer gets no back or
 * continue action.
 */
using System;
using static Valrovel.Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class TaskSummary : AstroViewElement, IHeaderData, IFooterData
    {
        [SerializeField]
        private float fadeOutTime = 0.1f;

        [SerializeField]
        private Ease fadeOutEase = Ease.Linear;

        [Header ("Header")]
        [SerializeField]
        private AutoLocalise missionNameText;

        [Header ("Task Summary")]
        [SerializeField]
        private AutoLocalise missionPhaseText;

        [SerializeField]
        private AutoLocalise taskName;

        [SerializeField]
        private CanvasGroup headerCg;

        [Header ("Completion Bonuses")]
        [SerializeField]
        private MissionSummaryCompletionBonuses completionBonuses;

        [Header ("Next Task")]
        [SerializeField]
        private TaskSummaryNextTask nextTask;

        [Header ("Canvas Group")]
        [SerializeField]
        private CanvasGroup canvasGroup;

        [Header ("Buttons")]
        [SerializeField]
        private Button continueButton;

        [SerializeField]
        private AutoLocalise continueButtonText;

        /// <summary>
        /// Set by Setup and invoked only once the intro has finished, from SkipOrContinue.
        /// </summary>
        private Action onContinue;
        /// <summary>
        /// Non-null while the intro runs; SkipOrContinue uses this to choose between speeding up
        /// and continuing.
        /// </summary>
        private DG.Tweening.Tween activeTween;
        private Mission activeMission;

        public override void AstroInitialise (Controller astroController)
        {
            base.AstroInitialise (astroController);
            // Button clicks and the additional-action input both run SkipOrContinue, while the
            // skip input only speeds up the intro and never continues.
            this.continueButton.onClick.AddListener (this.SkipOrContinue);

            this.SetAction (UIAction.Navigate_Additional_Action_1, this.SkipOrContinue, 0);
            this.SetAction (UIAction.Mission_Gameplay_Skip, this.SkipOnly, 0);

            this.completionBonuses.Initialise ();
            this.nextTask.Initialise ();
        }

        public void Setup (Mission mission, int phaseIndex, int taskIndex, MissionTemplate.Phase.Task.TaskReward[] taskRewards, int turnsRemaining, Action onContinue)
        {
            this.onContinue = onContinue;
            this.activeMission = mission;
            this.missionNameText.tag = mission.LocalisationTag ();
            // The phase shown is 1-based; for example, index 0 is shown as phase 1.
            int phase = phaseIndex + 1;
            this.missionPhaseText.variables.Set ("phase", phase, "phaseName", mission.PhaseLocalisationTag (phaseIndex));
            this.taskName.tag = mission.template.phases[phaseIndex].tasks[taskIndex].name;
            // Bonuses are hidden here, and Animate is called with false, so the bonus step is left
            // out of the sequence.
            this.completionBonuses.gameObject.SetActive(false);
            this.nextTask.Prepare (mission, phaseIndex, taskIndex);
            this.canvasGroup.alpha = 1f;
            // The label starts as skip, and the sequence's completion switches it to continue.
            this.continueButtonText.tag = "Mission_Summary_Skip";
            Animate (false);
        }

        private void Animate (bool animateCompletion)
        {
            Sequence sequence = DOTween.Sequence ();
            float time = 0.15f;
            // Timeline: the header is hidden at 0 and fades in from 0.15 s to 0.65 s. time then
            // reaches 0.9 s, where the bonuses would start. The next-task fade is pinned at 1.15 s
            // whatever time holds.
            sequence.Insert (0f, this.headerCg.DOFade (0f, 0f));
            sequence.Insert (time, this.headerCg.DOFade (1f, 0.50f));
            time += 0.75f;
            if (animateCompletion)
            {
                sequence.Insert (time, this.completionBonuses.Animate ());
                time += 0.75f;
            }
            sequence.Insert (1.15f, this.nextTask.Animate ());

            sequence.onComplete += () =>
            {
                this.activeTween = null;
                this.continueButtonText.tag = "Mission_Summary_Continue";
            };

            this.activeTween = sequence;

            // The intro starts at normal speed; a skip press raises it to 5.
            this.activeTween.timeScale = 1f;
        }

        private void SkipOnly ()
        {
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                // Only controller input plays the confirm sound here.
                AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
            }

            if (this.activeTween != null)
            {
                this.activeTween.timeScale = 5f;
            }
        }

        private void SkipOrContinue ()
        {
            if (ActiveInputDeviceTracker.LastSourceWasController)
            {
                AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
            }

            if (this.activeTween != null)
            {
                this.activeTween.timeScale = 5f;
            }
            else if (this.onContinue != null)
            {
                // onContinue is passed to the 0.3 s blackout as its callback instead of being
                // called directly.
                Blackout.instance.FadeInOut (0.30f, () => this.onContinue ());
            }
            else
            {
                // Reached only after the intro has finished when no callback is set.
                Debug.LogErrorFormat ("[Task Summary] Error: onContinue action not set!");
            }
        }



        public Action BackAction ()
        {
            return null;
        }

        public IFooterActionData ContinueAction ()
        {
            return default (IFooterActionData);
        }

        string IHeaderData.GetTitle (out bool localise)
        {
            localise = true;
            // Reads activeMission, which Setup assigns, so this expects Setup to have run.
            return this.activeMission.LocalisationTag();
        }

        bool IHeaderData.ShowResources ()
        {
            return true;
        }
    }
}
