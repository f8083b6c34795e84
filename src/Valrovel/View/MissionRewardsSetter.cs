/*
 * Fills a reward or penalty panel for a mission. The two PopulateRewards overloads pick either
 * whole-mission or per-phase base rewards and a matching science label, then share one routine
 * that applies the simulation's agency modifiers and a diplomacy-based science bonus.
 * PopulatePenalties shows modified penalties as negative numbers and hides the whole panel when
 * there is nothing to show. Every value group is hidden when its value is zero, and the diplomacy
 * group is shown only for joint missions.
 */
using static Valrovel.Data.Rules;
using Valrovel.Model.Modifiers;
using Valrovel.Tutorial.Tooltips;
using DG.Tweening.Plugins;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using Data = Valrovel.Data;
using Model = Valrovel.Model;


namespace Valrovel.View
{
    [System.Obsolete]
    public class MissionRewardsSetter : MonoBehaviour
    {
        [Header("Objects")]
        [SerializeField] GameObject fundsObject;
        [SerializeField] GameObject scienceObject;
        [SerializeField] GameObject supportObject;
        [SerializeField] GameObject diplomacyObject;

        [Header("Values")]
        [SerializeField] TextSetter fundsValue;
        [SerializeField] AutoLocalise scienceLabel;
        [SerializeField] LocalisationVariables scienceVariables;
        [SerializeField] TextSetter prValue;
        [SerializeField] Image agencyFlag;
        [SerializeField] TextSetter diplomacyValue;

        public void PopulateRewards(Agency agency, Simulation sim, Mission mission)
        {
            Data.MissionTemplate.MissionReward baseMissionRewards = mission.template.GetTotalMissionRewards();
            INTERNAL_PopulateRewards(agency, sim, mission, baseMissionRewards, "MissionReward_TotalScience");
        }

        public void PopulateRewards(Agency agency, Simulation sim, Mission mission, int phaseIndex)
        {
            Data.MissionTemplate.MissionReward baseMissionRewards = mission.template.GetPhaseMissionRewards(phaseIndex);
            INTERNAL_PopulateRewards(agency, sim, mission, baseMissionRewards, "MissionReward_SciencePerTurn");
        }


        void INTERNAL_PopulateRewards(Agency agency, Simulation sim, Mission mission, Data.MissionTemplate.MissionReward baseRewards, string scienceTag)
        {
            // Funds, support and diplomacy are used as the simulation returns them; only science
            // gets the extra diplomacy scaling below.
            var missionRewards = sim.GetModifiedAgencyMissionRewards(agency, mission, baseRewards);

            //Modify the science with the diplomacy effect
            int science = missionRewards.Science;
            // Science becomes ceil(science × diplomacy modifier × agency science multiplier), e.g.
            // 10 × 1.15 × 1 = 11.5, rounded up to 12.
            ModifyScienceForDiplomacyBonus(agency, ref science);

            //Set the science label
            scienceLabel.tag = scienceTag;

            //Set the values
            SetValue(fundsObject, fundsValue, missionRewards.Funds, "#,##K");
            // The base reward's science turn count fills the turns variable beside the science
            // value.
            SetValue(scienceObject, scienceVariables, science, baseRewards.scienceTurns, "N0");
            SetValue(supportObject, prValue, missionRewards.Support, "N0");

            if (mission.IsJointMission)
            {

                // The friendly agency's flag is hidden when it has no sprite, so a stale sprite
                // from an earlier mission is not left showing.
                if (mission.templateInstance.jointMission.friendlyAgency.TryGetSprite(out var sprite))
                {
                    agencyFlag.sprite = sprite;
                    agencyFlag.enabled = true;
                }
                else
                {
                    agencyFlag.enabled = false;
                }
                
                SetValue(diplomacyObject, diplomacyValue, missionRewards.Diplomacy, "");
            }
            else
            {
                diplomacyObject.SetActive(false);
            }
        }

        void ModifyScienceForDiplomacyBonus(Agency agency, ref int science)
        {
            // Reads the simulation from the controller singleton rather than from a parameter.
            float diplomacyScienceModifier = GetDiplomacyScienceModifier(Controller.Instance.simulation, agency);
            science = Mathf.CeilToInt((science * diplomacyScienceModifier) * agency.scienceIncomeMultiplier);
        }

        /// <summary>
        /// Starts at 1 and adds the research effect of this agency's diplomacy status with each
        /// other agency, e.g. effects of 0.1 and 0.05 give 1.15.
        /// </summary>
        float GetDiplomacyScienceModifier(Simulation sim, Agency agency)
        {
            float percentModifier = 1f;
            foreach(Agency agency2 in sim.universe.agencies)
            {
                if (agency != agency2)
                {
                    Data.Diplomacy diplomacy = sim.GetDiplomacy(agency, agency2);
                    percentModifier += sim.GetDiplomacyEffectPercentage(agency, agency2, diplomacy.status, DiplomaticEffects.EffectType.Research);
                }
            }
            return percentModifier;
        }


        public bool PopulatePenalties(Mission mission)
        {
            var c = Controller.Instance;
            var penalty = mission.template.missionPenalty;
            // Penalties are modified for the client viewer's agency, not for an agency passed in.
            var missionPenalties = c.simulation.GetModifiedAgencyMissionPenalties(c.clientViewer.agency, mission, penalty);

            //Exit if no non-zero values
            if(missionPenalties.Funds == 0 && missionPenalties.Science == 0 && missionPenalties.Support == 0)
            {
                // When funds, science and support are all zero, the panel stays only if there is a
                // non-zero diplomacy penalty on a joint mission.
                if (missionPenalties.Diplomacy == 0 || !mission.IsJointMission)
                {
                    gameObject.SetActive(false);
                    return false;
                }  
            }
            gameObject.SetActive(true);

            // Set the science label
            scienceLabel.tag = "MissionReward_Science";

            //Set the values
            SetValue(fundsObject, fundsValue, -Mathf.Abs(missionPenalties.Funds), "N0");
            // Penalties always pass one turn for the turns variable.
            SetValue(scienceObject, scienceVariables, -Mathf.Abs(missionPenalties.Science), 1, "");
            SetValue(supportObject, prValue, -Mathf.Abs(missionPenalties.Support), "");

            if (mission.IsJointMission)
            {

                if (mission.templateInstance.jointMission.friendlyAgency.TryGetSprite(out var sprite))
                {
                    agencyFlag.sprite = sprite;
                    agencyFlag.enabled = true;
                }
                else
                {
                    agencyFlag.enabled = false;
                }

                SetValue(diplomacyObject, diplomacyValue, -Mathf.Abs(missionPenalties.Diplomacy), "");
            }
            else
            {
                diplomacyObject.SetActive(false);
            }

            return true;
        }


        /// <summary>
        /// A null setter or group is skipped, so panels can leave either unassigned; a zero value
        /// hides its group.
        /// </summary>
        static void SetValue(GameObject groupObject, TextSetter setter, int value, string formatter = "")
        {
            if (setter != null)
                setter.text = value.ToString(formatter);

            if (groupObject != null)
                groupObject.SetActive(value != 0);
        }

        /// <summary>
        /// The value is passed as a preformatted string while turns stays a raw integer.
        /// </summary>
        static void SetValue(GameObject groupObject, LocalisationVariables variables, int value, int turns, string formatter = "")
        {
            if (variables != null)
            {
                variables.Set("value", value.ToString(formatter),
                              "turns", turns);
            }

            if (groupObject != null)
                groupObject.SetActive(value != 0);
        }
    }
}
