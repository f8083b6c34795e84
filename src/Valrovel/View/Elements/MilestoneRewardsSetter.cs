/*
 * Shows the reward for a mission's primary milestone as the client's agency sees it: a rank
 * sprite, a rank header, the bonus percent, and support and science bonus markers. Populate reads
 * the shared controller's simulation and viewer agency, so both must exist before it is called.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using MathUtility = Valrovel.Common.Utilities.MathUtility;

namespace Valrovel.View.Elements
{
    [System.Obsolete]
    public class MilestoneRewardsSetter : MonoBehaviour
    {
        private const string HeaderPrefix = "MilestoneSetter_Header_Rank";

        [Header("Icon")]
        [SerializeField] private Image milestoneIcon;

        [Header("Text")]
        [SerializeField] private AutoLocalise milestoneHeaderText;

        [FormerlySerializedAs("bonusObject")]
        [SerializeField] private GameObject supportBonusObject;
        [SerializeField] private GameObject scienceBonusObject;
        [SerializeField] private LocalisationVariables variables;

        public bool Populate(MissionTemplate mission)
        {
            string missionMilestone = mission.primaryMilestone;

            var controller = Controller.Instance;
            var simulation = controller.simulation;
            var agency = controller.clientViewer.agency;

            // If the agency has already completed the milestone, the element is hidden and
            // Populate returns false.
            if (simulation.TryGetAgencyTurnCompletedMilestone(agency, missionMilestone, out _))
            {
                gameObject.SetActive(false);
                return false;
            }

            gameObject.SetActive(true);


            int rankOfMilestone = simulation.GetAgencyMilestoneRank(agency, missionMilestone);
            milestoneIcon.sprite = ViewData.GetMilestoneAwardSprite(rankOfMilestone);

            // Turns the reward bonus fraction into a rounded percent; 0.25 gives 25.
            int milestoneBonus = MathUtility.RoundToInt(simulation.GetAgencyMilestoneRewardBonus(agency, missionMilestone, true) * 100);

            variables.Set("bonus", milestoneBonus);

            SetupMilestoneTexts(rankOfMilestone);

            supportBonusObject.SetActive(mission.GetTotalMissionRewards().pr > 0);
            // Reads the support marker's state set on the line above. The science marker therefore
            // appears only when the mission pays support and the agency has the science bonus
            // trait.
            scienceBonusObject.SetActive(supportBonusObject.activeSelf && agency.HasTrait(AgencyTrait.EAgencyTrait.MilestoneScienceBonus));
            gameObject.SetActive(true);
            return true;
        }

        private void SetupMilestoneTexts(int rank)
        {
            // Header entries exist only for ranks 1 to 3; any other rank logs an error.
            if (rank >= 1 && rank <= 3)
            {
                milestoneHeaderText.tag = $"{HeaderPrefix}{rank}";
            }
            else
            {
                gameObject.SetActive(false);
                Debug.LogError($"Invalid rank passed: {rank}");
            }
        }
    }
}
