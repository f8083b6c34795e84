/*
 * Fills the active milestone challenge panel for an agency. Setup reads the challenge, builds one
 * pooled counter pip per milestone and chooses localisation tags. It then hands the objective and
 * reward variable sets to SetChallengeVariables and SetRewardVariables, which fill in values
 * according to the challenge and reward type. The agency and challenge it stores are returned
 * through the two data-binding interfaces, so those bindings reflect the most recent Setup call.
 */
using Valrovel.Model.MilestoneChallenge;
using Valrovel.Tutorial.Tooltips;
using DG.Tweening;
using UnityEngine;


namespace Valrovel.View
{
    using Model = Model.MilestoneChallenge.MilestoneChallenge;
    using Agency = Valrovel.Agency;
    using Data = Data;

    public class MilestoneChallengeElement : MonoBehaviour,
                                             IDataBinding<Model>,
                                             IDataBinding<Agency>
    {
        [SerializeField] AutoLocalise objectiveText;
        [SerializeField] AutoLocalise rewardsText;
        [SerializeField] MilestoneChallengeCounter counterTemplate;

        [SerializeField] LocalisationVariables objectiveVariables;
        [SerializeField] LocalisationVariables rewardVariables;
        

        Tween activeTween;

        Agency agency;
        Model milestoneChallenge;
        SimplePooler<MilestoneChallengeCounter> counterPooler;
        

        /// <summary>
        /// May be called repeatedly; each call frees all pips and rebuilds them, so the counters
        /// never accumulate across refreshes.
        /// </summary>
        public void Setup(Agency agency, ClientViewer clientViewer)
        {
            this.agency = agency;

            // The pooler is created only on the first call, spawning under the template's parent,
            // and the template itself is hidden so it is never shown as a pip.
            if(counterPooler == null)
            {
                counterPooler = new SimplePooler<MilestoneChallengeCounter>(counterTemplate, counterTemplate.transform.parent);
                counterTemplate.gameObject.SetActive(false);
            }

            milestoneChallenge = agency.activeMilestoneChallenge;

            // With no challenge set, or with all challenges done, only fallback text tags are
            // shown and the pips are cleared; the variable setters are skipped because there is no
            // challenge to read.
            if(agency.allMilestoneChallengesComplete || milestoneChallenge == null)
            {
                objectiveText.tag = milestoneChallenge == null ? "MilestoneChallenge_NoChallengeSet" : "MilestoneChallenge_All_Complete";
                rewardsText.tag = "MilestoneChallenge_Reward_None";
                counterPooler.FreeAll();
                return;
            }
            
            gameObject.SetActive(true);
            counterPooler.FreeAll();
            // One pip per milestone, filled while its index is below the completed count, e.g. 4
            // milestones and 2 tasks completed give two filled then two empty pips.
            for (int i = 0; i < milestoneChallenge.MilestoneCount; ++i)
                counterPooler.Get().SetFilled(i < agency.challengeTasksCompleted);


            objectiveText.tag = milestoneChallenge.ChallengeSummaryLocalisationTag;
            SetChallengeVariables(objectiveVariables, milestoneChallenge);

            rewardsText.tag = milestoneChallenge.ChallengeRewardLocalisationTag;
            SetRewardVariables(rewardVariables, milestoneChallenge);
        }



        /// <summary>
        /// Only named-mission and before-agency types add variables; plain milestone counts and
        /// unlisted types leave the variable set untouched.
        /// </summary>
        public void SetChallengeVariables(LocalisationVariables variables, Model milestoneChallenge)
        {
            switch(milestoneChallenge.Type)
            {
                default:
                    break;

                case Model.EType.CompleteMilestoneNamed:
                case Model.EType.CompleteMilestoneNamedAtRank:
                    // The mission variable carries a localisation key built from the mission ID,
                    // not a display name.
                    variables.Set("mission", "Name_" + milestoneChallenge.MissionID);
                    break;


                case Model.EType.CompleteMilestones:
                case Model.EType.CompleteMilestonesAtRank:
                    break;


                case Model.EType.CompleteMilestoneBeforeAgency:
                    variables.Set("mission", "Name_" + milestoneChallenge.MissionID);
                    variables.Set("agency", milestoneChallenge.rivalAgency.NameLocalised);
                    break;
            }
        }

        /// <summary>
        /// Funds rewards get a formatted cost; the three research rewards get a percentage and a
        /// month count; other reward types set nothing.
        /// </summary>
        public void SetRewardVariables(LocalisationVariables variables, Model milestoneChallenge)
        {
            switch(milestoneChallenge.Reward)
            {
                case Model.RewardType.Funds:
                    variables.Set("value", Data.instance.FormatCost(milestoneChallenge.FundsReward));
                    break;


                case Model.RewardType.VehicleResearch:
                case Model.RewardType.BaseResearch:
                case Model.RewardType.MissionResearch:
                    // A reduction of 0.25 is shown as 25.
                    variables.Set("value", milestoneChallenge.ScienceCostReduction * 100f); // Convert to percentage
                    variables.Set("months", milestoneChallenge.ScienceReward);
                    break;

            }
        }

        /// <summary>
        /// Returns null when the agency had no active challenge at the last Setup.
        /// </summary>
        Model IDataBinding<Model>.GetBinding()
        {
            return milestoneChallenge;
        }

        Agency IDataBinding<Agency>.GetBinding()
        {
            return agency;
        }
    }
}
