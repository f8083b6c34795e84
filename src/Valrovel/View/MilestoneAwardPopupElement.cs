/*
 * Plays the popup shown when a milestone is awarded, and the follow-up sequence when the agency's
 * milestone challenge is completed and a new one is revealed. Setup fills the rank icon and
 * colour, the reward amounts, the objective counters and the challenge texts from the agency, the
 * mission and the rewards, and it logs a game event when the challenge is complete. PrepareTween
 * rewinds and hides every timeline. Animate then builds a DOTween sequence that drives the
 * PlayableDirectors by hand and returns its total length. AnimateNewChallenge plays the reveal of
 * the new challenge and closes the popup when it ends. Skip input is passed on through the
 * OnSkipRequested event.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MilestoneAwardPopupElement : AstroPopupElement
    {
        /// <summary>
        /// When set, Animate and AnimateNewChallenge always take the challenge-completed branch,
        /// whatever the agency's state.
        /// </summary>
        [SerializeField] bool TestTweens;

        [Header("Components")]
        [SerializeField] Image milestoneIcon = null;
        [SerializeField] Image milestoneBadge = null;
        [SerializeField] AutoLocalise milestoneAchievedText = null;
        [SerializeField] AutoLocalise milestoneName = null;
        [SerializeField] TextSetter milestoneRank = null;
        [SerializeField] GameObject milestoneGroup = null;
        [SerializeField] GameObject milestoneParticleFX = null;
        [SerializeField] GameObject milestoneChallengeParticleFX = null;
        [SerializeField] RectTransform window = null;
        
        [Header("Rewards")]
        [SerializeField] TextSetter supportReward = null;
        [SerializeField] TextSetter scienceReward = null;

        [Header("Timeline - Milestone Complete")]
        [SerializeField] PlayableDirector MilestoneComplete = null;
        [SerializeField] PlayableDirector MSC_Complete_In = null;
        [SerializeField] PlayableDirector MSC_Complete_Out = null;
        [SerializeField] PlayableDirector MSC_Complete_OneTake = null;

        [Header("Timeline - Milestone Challnge New")]
        [SerializeField] PlayableDirector MSC_NewChallenge = null;

        /// <summary>
        /// Only declared here. None of the shown methods assign or read it.
        /// </summary>
        PlayableDirector activePlayable;

        [Header("Colours")]
        [SerializeField] Color[] colours;
        [Header("Milestone Challenge Details")]
        [SerializeField] GameObject[] ObjectiveCounters;
        /// <summary>
        /// Fill markers on the counters. They are all hidden in Setup and lit in
        /// AnimateObjectiveMarkers.
        /// </summary>
        [SerializeField] GameObject[] fills;
        [SerializeField] AutoLocalise objectiveText = null;
        [SerializeField] AutoLocalise rewardText = null;
        [SerializeField] AutoLocalise rewardSwipeText = null;
        [SerializeField] AutoLocalise challengeHeader = null;
        [SerializeField] LocalisationVariables objectiveVariables;
        [SerializeField] LocalisationVariables rewardVariables;

        [Header("Timeline - Milestone Challenge Complete")]
        [SerializeField] float objectiveAnimationTimeOffset = 1f;

        Action onClose;
        Action onFocus;

        Agency playerAgency;
        Coroutine coroutine;

        /// <summary>
        /// Animate's out parameter has the same name, so Animate writes the caller's variable and
        /// not this field.
        /// </summary>
        float tweenDuration = 0;

        Tween activeTween;

        public event SkipRequest OnSkipRequested;
        public delegate void SkipRequest();

        /// <summary>
        /// Kept from the last non-null activeMilestoneChallenge seen. If the agency has no
        /// challenge it keeps whatever value it had before.
        /// </summary>
        Valrovel.Model.MilestoneChallenge.MilestoneChallenge milestoneChallenge;
        Mission playerMission;
        Simulation sim;

        public void Setup(Agency agency, Mission mission, RewardState rewards, Action onFocus = null, Action onClose = null)
        {
            sim = astroController.simulation;
            // Cleared and then set again a few lines below, so it ends up as the mission argument.
            playerMission = null;

            this.onFocus = onFocus;
            this.onClose = onClose;
            this.playerAgency = agency;
            playerMission = mission;

            if (playerAgency.activeMilestoneChallenge != null)
            {
                milestoneChallenge = playerAgency.activeMilestoneChallenge;              
            }

            activeTween = null;

            // The skip input is forwarded to listeners of OnSkipRequested. This popup does not end
            // any tween itself.
            SetAction(UIAction.Mission_Gameplay_Skip, SkipRequested);
            int rank = astroController.simulation.GetAgencyMilestoneRank(agency, mission.template.id);

            // Icons
            milestoneIcon.sprite = ViewData.GetMilestoneAwardSprite(rank);
            milestoneBadge.sprite = ViewData.GetMilestoneBadge(mission.template.id);
            // The achieved text and the rank label share one colour. Rank 1 takes colours[0], and
            // any rank outside the array gives white.
            milestoneAchievedText.color = GetRankColour(rank);
            milestoneRank.color = GetRankColour(rank);

            // RW
            if (rewards.support > 0)
            {
                // Each reward label is shown only for a positive amount. A support reward of 50
                // displays the support sprite followed by 50, and a reward of 0 hides the label.
                supportReward.text = string.Format("<size=120%><sprite name=Support></size> {0}", rewards.support);
                supportReward.gameObject.SetActive(true);
            }
            else
            {
                supportReward.gameObject.SetActive(false);
            }

            if (rewards.science > 0)
            {
                scienceReward.text = string.Format("<size=120%><sprite name=Science></size> {0}", rewards.science);
                scienceReward.gameObject.SetActive(true);
            }
            else
            {
                scienceReward.gameObject.SetActive(false);
            }

            milestoneName.tag = mission.LocalisationTag();
            milestoneRank.text = ViewData.GetMilestoneRankText(rank);

            // This sets up every objective counter as inactive, just in case.
            foreach (GameObject fill in fills)
            {
                fill.SetActive(false);
            }

            if (playerAgency.activeMilestoneChallenge != null)
            {
                // With a challenge active, every counter is hidden first and then the first
                // MilestoneCount are enabled. For example, with five counters and a count of 2,
                // only counters 0 and 1 stay visible.
                foreach (GameObject counter in ObjectiveCounters)
                {
                    counter.SetActive(false);
                }

                for (int i = 0; i < playerAgency.activeMilestoneChallenge.MilestoneCount; i++)
                {
                    ObjectiveCounters[i].SetActive(true);
                }
            }
            else
            {
                // Without a challenge, the first three counters are enabled and any others keep
                // their previous active state.
                for (int i = 0; i < 3; i++)
                {
                    ObjectiveCounters[i].SetActive(true);
                }
            }

            // Milestone Challenge
            if (playerAgency.activeMilestoneChallenge != null)
            {
                objectiveText.tag = playerAgency.activeMilestoneChallenge.ChallengeSummaryLocalisationTag;

                // The objective text and the reward text each get their localisation variables
                // from the current challenge.
                SetChallengeVariables(objectiveVariables);

                rewardText.tag = milestoneChallenge.ChallengeRewardLocalisationTag;
                SetRewardVariables(rewardVariables);

                rewardSwipeText.tag = milestoneChallenge.ChallengeRewardLocalisationTag;
                // The swipe text uses the same reward tag, but fills its own variables object.
                SetRewardVariables(rewardSwipeText.variables);

                // Event for Completion
                if (sim.CheckMilestoneChallengeCompleted(playerAgency, false))
                {
                    sim.EventLog.AddOccurred(new Control.GameEventLog.GameEvent(
                    agency,
                    Control.GameEventLog.GameEvent.EType.Milestone_Challenge,
                    "MilestoneChallenge_Succeeded",
                    sim.universe.turn,
                    "EventLog_MilestoneChallenge_Succeeded",
                    false,
                    false,
                    new object[] { "challenge", agency.activeMilestoneChallenge.ChallengeSummaryLocalisationTag }));
                }
            }
            else
            {
                // Standard Mission
                objectiveText.tag = mission.LocalisationTag();
                challengeHeader.text = mission.LocalisationTag();
            }
        }

        void SkipRequested()
        {
            // The event is raised only when something has subscribed to it.
            if (OnSkipRequested != null)
            {
                OnSkipRequested();
            }
        }

        /// <summary>
        /// Refreshes the challenge texts and counters for the agency's new challenge, then rewinds
        /// and hides the new-challenge timeline so that AnimateNewChallenge can play it from the
        /// start.
        /// </summary>
        public void PrepareNewChallenge(Agency agency)
        {
            playerAgency = agency;
            if (playerAgency.activeMilestoneChallenge != null)
            {
                milestoneChallenge = playerAgency.activeMilestoneChallenge;
            }

            foreach (GameObject fill in fills)
            {
                fill.SetActive(false);
            }

            foreach (GameObject counter in ObjectiveCounters)
            {
                counter.SetActive(false);
            }

            if (playerAgency.activeMilestoneChallenge != null)
            {
                for (int i = 0; i < playerAgency.activeMilestoneChallenge.MilestoneCount; i++)
                {
                    ObjectiveCounters[i].SetActive(true);
                }
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    ObjectiveCounters[i].SetActive(true);
                }
            }

            // Milestone Challenge
            if (playerAgency.activeMilestoneChallenge != null)
            {
                objectiveText.tag = playerAgency.activeMilestoneChallenge.ChallengeSummaryLocalisationTag;
                SetChallengeVariables(objectiveVariables);
                
                rewardText.tag = milestoneChallenge.ChallengeRewardLocalisationTag;
                SetRewardVariables(rewardVariables);
            }
            else
            {
                // Without a challenge the texts are left unchanged and an error is logged. The
                // counters have already been reset by the code above.
                Debug.LogError("Agency missing Milestone Challenge");
            }
           
            MSC_NewChallenge.Stop();
            MSC_NewChallenge.time = 0;
            MSC_NewChallenge.DeferredEvaluate();
            MSC_NewChallenge.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each director is stopped, set to time 0, evaluated so the first frame is applied, and
        /// then hidden. The sequences activate them again at their start times.
        /// </summary>
        public void PrepareTween(bool NewChallenge)
        {

            MilestoneComplete.Stop();
            MilestoneComplete.time = 0;
            MilestoneComplete.DeferredEvaluate();
            MilestoneComplete.gameObject.SetActive(false);

            MSC_Complete_OneTake.Stop();
            MSC_Complete_OneTake.time = 0;
            MSC_Complete_OneTake.DeferredEvaluate();
            MSC_Complete_OneTake.gameObject.SetActive(false);

            MSC_NewChallenge.Stop();
            MSC_NewChallenge.time = 0;
            MSC_NewChallenge.DeferredEvaluate();
            MSC_NewChallenge.gameObject.SetActive(false);

            milestoneChallengeParticleFX.SetActive(true);
            milestoneParticleFX.SetActive(true);

            if(NewChallenge)
            {
                // Only the new-challenge tween is built here. The milestone tween comes from
                // Animate, which the caller runs separately.
                activeTween = AnimateNewChallenge();
                activeTween.timeScale = 1;
            }
        }

        /// <summary>
        /// Returns a sequence that plays the milestone timeline from 0, and gives back through
        /// tweenDuration the time at which everything ends. For example, with a 3 s milestone
        /// timeline and a 4 s one-take timeline, tweenDuration becomes 7 when the challenge is
        /// completed, and 3 otherwise.
        /// </summary>
        public Tween Animate(Sequence mainSequence, out float tweenDuration)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.SetId("MilestoneAnimation");
            tweenDuration = 0;

            // Animate Milestone Mode
            tweenDuration = (float)MilestoneComplete.duration;
            // Join places the milestone timeline at the start of the empty sequence. The director
            // is activated by the callback at 0 so that it becomes visible together with the
            // tween.
            sequence.Join(DOPlay(MilestoneComplete, (float)MilestoneComplete.duration, tweenDuration));
            sequence.InsertCallback(0, () =>
            {
                MilestoneComplete.gameObject.SetActive(true);
            });

            // Animate Challenge Mode
            if (TestTweens || playerAgency.activeMilestoneChallenge != null && sim.MissionWasMilestoneChallenge(playerAgency, playerMission))
            {
                if (TestTweens || sim.CheckMilestoneChallengeCompleted(playerAgency, true))
                {
                    // This means the mission that has launched is the one that completes the MC.
                    sequence.AppendCallback(() =>
                    {
                        mainSequence.timeScale = 1;
                    });

                    // The one-take timeline starts exactly where the milestone timeline ends. Its
                    // fills are lit objectiveAnimationTimeOffset seconds later, for example at 3 +
                    // 1 = 4 s.
                    sequence.Insert(tweenDuration, DOPlay(MSC_Complete_OneTake, (float)MSC_Complete_OneTake.duration, (float)MSC_Complete_OneTake.duration));
                    sequence.InsertCallback(tweenDuration, () =>
                    {
                        MSC_Complete_OneTake.gameObject.SetActive(true);
                    });
                    sequence.InsertCallback(tweenDuration + objectiveAnimationTimeOffset, () =>
                    {
                        AnimateObjectiveMarkers();
                    });

                    tweenDuration += (float)MSC_Complete_OneTake.duration;
                }
            }

            return sequence;
        }

        // Second part of animation.
        public Tween AnimateNewChallenge()
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Join(DOPlay(MSC_NewChallenge, (float)MSC_NewChallenge.duration, (float)MSC_NewChallenge.duration));
            // The director is activated 0.1 s into the sequence and not at 0.
            sequence.InsertCallback(0.1f, () =>
            {
                MSC_NewChallenge.gameObject.SetActive(true);
            });

            // When the reveal finishes, the popup closes and the milestone group is hidden, so no
            // separate close call is needed afterwards.
            sequence.onComplete += () =>
            {
                Close(false);
                milestoneGroup.SetActive(false);
            };

            return sequence;
        }

        void AnimateObjectiveMarkers()
        {
            // Lights fills from index 0 up to and including challengeTasksCompleted. A value of 1
            // lights fills 0 and 1.
            for (int i = 0; i <= agency.challengeTasksCompleted; i++)
            {
                fills[i].SetActive(true);
            }
        }

        void SetNewChallengeData()
        {
            if (playerAgency.activeMilestoneChallenge != null)
            {
                objectiveText.tag = playerAgency.activeMilestoneChallenge.ChallengeSummaryLocalisationTag;
                SetChallengeVariables(objectiveVariables);


                rewardText.tag = milestoneChallenge.ChallengeRewardLocalisationTag;
                SetRewardVariables(rewardVariables);

            }
        }

        /// <summary>
        /// Tweens the director's time from 0 to endValue over duration, evaluating each step by
        /// hand so the timeline follows the tween and not its own clock. SetUpdate(true) makes the
        /// tween ignore Unity's time scale, and the ease is linear so timeline time moves at a
        /// constant rate.
        /// </summary>
        Tween DOPlay(PlayableDirector director, float endValue, float duration)
        {
            director.time = 0;
            return DOTween.To(() => director.time, t =>
            {
                director.time = t;
                director.DeferredEvaluate();
            }, endValue, duration).SetUpdate(true).SetEase(Ease.Linear);
        }

        protected override void OnFocused()
        {
            base.OnFocused();

            AudioManager.Instance.Play(AudioClipId.SFX_Milestone);

            if (onFocus != null)
            {
                onFocus();
            }
        }

        protected override void PlayClose()
        {
            // Clears the tween reference and stops any running coroutine before the base close
            // runs. onClose is invoked last.
            activeTween = null;

            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }

            base.PlayClose();

            if (onClose != null)
            {
                onClose();
            }
        }

        /// <summary>
        /// Maps rank to a colour by index. With three colours, ranks 1 to 3 use colours[0] to
        /// colours[2], and rank 0 or rank 4 gives white.
        /// </summary>
        Color GetRankColour(int rank)
        {
            if (rank >= 1 && rank < (colours.Length + 1))
            {
                return colours[rank - 1];
            }
            else
            {
                return Color.white;
            }
        }

        public void SetChallengeVariables(LocalisationVariables variables)
        {
            // Challenges that name a mission get a "mission" variable built as "Name_" followed by
            // the mission id. The before-agency type also sets the rival's localised name.
            // Count-based types and unknown types set nothing.
            switch (milestoneChallenge.Type)
            {
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneNamed:
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneNamedAtRank:
                    variables.Set("mission", string.Format("Name_{0}", milestoneChallenge.MissionID));
                    break;
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestoneBeforeAgency:
                    variables.Set("mission", string.Format("Name_{0}", milestoneChallenge.MissionID));
                    variables.Set("agency", milestoneChallenge.rivalAgency.NameLocalised);
                    break;
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestones:
                case Model.MilestoneChallenge.MilestoneChallenge.EType.CompleteMilestonesAtRank:
                    break;
                default:
                    return;
            }
        }

        public void SetRewardVariables(LocalisationVariables variables)
        {
            // A funds reward sets "value" to the formatted cost. Research rewards set "value" as a
            // percentage, so a reduction of 0.25 gives 25, and "months" from ScienceReward. Other
            // reward types set nothing.
            switch (milestoneChallenge.Reward)
            {
                case Model.MilestoneChallenge.MilestoneChallenge.RewardType.Funds:
                    variables.Set("value", Data.instance.FormatCost(milestoneChallenge.FundsReward, false, false));
                    break;

                case Model.MilestoneChallenge.MilestoneChallenge.RewardType.VehicleResearch:
                case Model.MilestoneChallenge.MilestoneChallenge.RewardType.BaseResearch:
                case Model.MilestoneChallenge.MilestoneChallenge.RewardType.MissionResearch:
                    variables.Set("value", milestoneChallenge.ScienceCostReduction * 100f);
                    variables.Set("months", milestoneChallenge.ScienceReward);
                    break;

                default:
                    return;
            }
        }
    }
}
