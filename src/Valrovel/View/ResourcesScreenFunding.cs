/*
 * Fills the funding tab with the tier fixed at the last funding review, that tier's income and
 * required support, and the next tier's requirement. When a higher tier exists, it also shows that
 * tier's income, the agency's support against its requirement, the next review date and an
 * estimate of mission support earned before that review. Otherwise it shows the max-tier panel.
 * The view never reports scrolling.
 */
using Valrovel.Common;
using Valrovel.Common.Utilities;
using static Valrovel.Data;
using Valrovel.Model.Modifiers;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class ResourcesScreenFunding : ResourcesScreenView
    {
        [Header("Current Funding")]
        [SerializeField] private LocalisationVariables currentTierVariables = null;
        [SerializeField] private TextSetter currentMonthlyIncome = null;
        [SerializeField] private TextSetter currentTierRequirement = null;
        [SerializeField] private LocalisationVariables currentTierNextTierMessage = null;

        [Header("Next Funding")]
        [SerializeField] private GameObject nextTierObject = null;
        [SerializeField] private LocalisationVariables nextTierVariables = null;
        [SerializeField] private TextSetter nextMonthlyIncome = null;
        [SerializeField] private TextSetter nextRequirement = null;
        [SerializeField] private TextSetter potentialSupport = null;
        [SerializeField] private TextSetter nextReviewDate = null;
        [SerializeField] private TextSetter timeTilNextReview = null;

        [Header("Max Funding")]
        [SerializeField] private GameObject maxTierObject = null;

        public override bool IsScrollable()
        {
            // Reports no scrolling whatever its layout.
            return false;
        }

        public override void Show(ResourcesScreen view)
        {
            view.SetMode(ResourcesScreen.Mode.Funding);

            var agency = view.agency;

            int currentTurn = view.Sim.universe.turn;
            int reviewInterval = view.Sim.gamedata.rules.fundingReviewInterval;
            int turnsSinceReview = agency.turnsSinceLastFundingReview;

            // This is the number of turns until the next review. With an interval of 12, 5 turns
            // since the review and turn 40, it is 7, and the review turn is 47.
            int turnsWaited = reviewInterval - turnsSinceReview;
            int turnsTillPotentialReview = currentTurn + turnsWaited;

            var currentTier = view.Sim.GetAgencyFundingTierAtTurn(agency, currentTurn - turnsSinceReview);
            // A returned tier equal to the current one is treated below as meaning that no higher
            // tier exists.
            var nextPotentialTier = view.Sim.GetAgencyFundingTier(agency, currentTier.tier + 1);

            #region Current Funding Tier Info
            currentTierVariables.Set("tierNumber", currentTier.tier);

            int currentTierIncome = view.Sim.GetAgencyGovernmentIncome(agency);
            ResourcesScreen.FormatCost(currentMonthlyIncome, currentTierIncome, true, true);

            currentTierRequirement.text = Data.instance.FormatSupport(currentTier.requiredSupport);

            // This is set even in the max-tier case, using whatever tier was returned.
            currentTierNextTierMessage.Set("value", nextPotentialTier.requiredSupport);
            #endregion

            #region Next Funding Tier Info
            if (currentTier.tier != nextPotentialTier.tier)
            {
                nextTierVariables.Set("tierNumber", nextPotentialTier.tier);

                // The next tier's base income is scaled by the agency multiplier and rounded
                // before being passed through GetAgencyGovernmentIncome.
                int nextMonthlyIncomeValue = view.Sim.GetAgencyGovernmentIncome(agency,
                    MathUtility.RoundToInt(nextPotentialTier.monthlyIncome * agency.monthlyIncomeMultiplier));

                ResourcesScreen.FormatCost(nextMonthlyIncome, nextMonthlyIncomeValue, true, true);

                // Support that meets or exceeds the requirement is shown in green.
                nextRequirement.text = agency.support >= nextPotentialTier.requiredSupport ?
                    string.Format("<color=#00FF00>{0}</color> / <style=Emphasis>{1:N0}</style>",
                    Data.instance.FormatSupport(agency.support),
                    nextPotentialTier.requiredSupport)
                    :
                    string.Format("{0} / <style=Emphasis>{1:N0}</style>",
                    Data.instance.FormatSupport(agency.support),
                    nextPotentialTier.requiredSupport);

                potentialSupport.text = Data.instance.FormatSupport(GetPotentialSupport(view.Sim, agency, turnsTillPotentialReview), true);
                nextReviewDate.text = Data.instance.FormatDate(turnsTillPotentialReview);
                timeTilNextReview.text = "(" + Data.instance.FormatTurnDuration(turnsWaited, true) + ")";

                nextTierObject.SetActive(true);
                maxTierObject.SetActive(false);
            }
            else
            {
                nextTierObject.SetActive(false);
                maxTierObject.SetActive(true);
            }
            #endregion

            base.Show(view);
        }

        /// <summary>
        /// From launchTurn, each phase's turn is found by adding the turn delays in order. A phase
        /// counts if the mission has not passed it (currentPhaseIndex &lt;= j) and its turn falls
        /// strictly before the review turn. Example: launch 40, delays 3 and 5, phase index 1,
        /// review 47: phase 0 (turn 43) is already passed and phase 1 (turn 48) is too late, so the
        /// result is 0.
        /// </summary>
        private static int GetPotentialSupport(Simulation sim, Agency agency, int reviewTurn)
        {
            var aMissions = Simulation.GetActiveMissions(agency);
            int totalSupport = 0;

            foreach (Mission mission in aMissions)
            {
                var missionTemplate = mission.template;
                int currentTurn = mission.launchTurn;

                if (missionTemplate.PhaseCount > 0)
                {
                    for (int j = 0; j < missionTemplate.phases.Length; j++)
                    {
                        currentTurn += missionTemplate.phases[j].turnDelay;

                        if ((mission.currentPhaseIndex <= j) && (currentTurn < reviewTurn))
                        { 
                            var phaseRewards = missionTemplate.GetPhaseMissionRewards(j);
                            // Phase rewards are passed through the agency's mission reward
                            // modifiers before their support is added.
                            var actualRewards = sim.GetModifiedAgencyMissionRewards(agency, mission, phaseRewards);

                            totalSupport += actualRewards.Support;
                        }
                    }
                }
                else if (currentTurn < reviewTurn)
                {
                    var totalRewards = mission.GetTotalMissionRewards(agency, sim);

                    totalSupport += totalRewards.Support;
                }
            }

            return totalSupport;
        }
    }
}
