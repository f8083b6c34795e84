/*
 * Fills in one Mars readiness reward row for either a research item or a mission, choosing between
 * expertise, preparation and experience content. The row is hidden when the agency has not
 * unlocked Mars preparation or there is nothing to show. Each overload writes localisation tags,
 * an icon and a "value" variable, and sets the row's own active state last.
 */
using UnityEngine;
using UnityEngine.UI;
using Valrovel.Model.Modifiers;

namespace Valrovel.View
{
    public class MarsReadinessRewardsSetter : MonoBehaviour
    {
        /// <summary>
        /// Header and stat keys are paired by reward kind, and each branch assigns one header key
        /// together with its matching stat key.
        /// </summary>
        private const string Experience = "RaceToMars_Experience";
        private const string Expertise = "RaceToMars_Expertise";
        private const string Preparation = "RaceToMars_Preparation";
        private const string ExperienceStat = "Stat_MarsExperience_Gained";
        private const string ExpertiseStat = "Stat_MarsExperience_Expertise";
        private const string PreparationStat = "Stat_MarsExperience_Preparation";

        [SerializeField] private Image valueSprite;
        [SerializeField] private AutoLocalise headerText;
        [SerializeField] private AutoLocalise valueText;
        [SerializeField] private LocalisationVariables valueVariables;

        public void Populate(Agency agency, Simulation sim, Data.Research tech)
        {
            // A research item shows a row only when it grants positive expertise and the agency
            // has unlocked preparation; otherwise the row is hidden.
            if (tech.expertise > 0 && sim.HasAgencyUnlockedMarsPreparation(agency))
            {
                if (headerText != null)
                {
                    headerText.tag = Expertise;
                }
                if (valueText != null && valueVariables != null && valueSprite != null)
                {
                    valueText.tag = ExpertiseStat;
                    valueSprite.sprite = ViewData.GetMarsReadinessExpertiseSprite;
                    // The raw expertise amount is converted to a percentage before display.
                    valueVariables.Set("value", Data.MarsReadiness.Expertise.GetPercentage(tech.expertise));
                }
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Populate(Agency agency, Simulation sim, Mission mission)
        {
            if (!sim.HasAgencyUnlockedMarsPreparation(agency))
            {
                gameObject.SetActive(false);
                return;
            }

            float value = 0;
            float preparationValue = 0;
            
            // Preparation missions show the simulation's preparation percentage directly rather
            // than a per-mission amount.
            if (mission.template.isMarsPreparationMission)
            {
                preparationValue = sim.GetMarsPreparationPercentageAmount();
                
                if (valueText != null && valueVariables != null && valueSprite != null)
                {
                    headerText.tag = Preparation;
                    valueText.tag = PreparationStat;
                    valueSprite.sprite = ViewData.GetMarsReadinessPreparationSprite;
                    valueVariables.Set("value", preparationValue);
                }
            }
            else
            {
                var experience = mission.template.marsReadinessExperience;
                // A non-preparation mission with zero or negative experience has nothing to
                // reward, so the row is hidden and no fields are touched.
                if (experience.value <= 0)
                {
                    gameObject.SetActive(false);
                    return;
                }

                value = experience.value;
                // The template's base experience passes through the simulation's agency modifiers,
                // and only the modified experience is shown as a percentage.
                ModifiedMarsReadiness modifiedValue = sim.GetModifiedAgencyMarsReadiness(agency, mission, value);
                
                if (valueText != null && valueVariables != null && valueSprite != null)
                {
                    headerText.tag = Experience;
                    valueText.tag = ExperienceStat;
                    valueSprite.sprite = ViewData.GetMarsReadinessExperienceSprite;
                    valueVariables.Set("value", Data.MarsReadiness.Experience.GetPercentage(modifiedValue.Experience));
                }
            }

            gameObject.SetActive(true);
        }
    }
}
