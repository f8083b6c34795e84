/*
 * Fills the mission sidebar's launch information for one mission: the launch date and
 * launch-window modifier, the chosen training and its bonuses, reliability and reward icons, and a
 * pooled list of vehicle effect entries. AstroInitialise must run before SetMission because it
 * creates the pooler that SetEffects uses. SetMission does nothing for a null mission, so the
 * panel keeps showing the previous one. The serialized flags decide whether optimal and suboptimal
 * colouring goes on the background images or on the text, whether the no-training object appears,
 * and whether vehicle traits are listed.
 */
using Valrovel.Model;
using Valrovel.Model.Modifiers;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Common.Utilities.MathUtility;

namespace Valrovel.View
{
    public class MissionSidebarLaunchInfo : MissionSidebarScreenElement
    {
        [Header("Launch Date")]
        [SerializeField]
        private AutoLocalise dateText;
        [Space, SerializeField]
        private GameObject launchModifierContainer;
        [SerializeField]
        private AutoLocalise launchModifierTitle;
        [SerializeField]
        private TextSetter launchModifierValue;
        [Space, SerializeField]
        private bool useBackgroundHighlight;
        [Space, SerializeField]
        private Color textOptimalColor;
        [SerializeField]
        private Color textSuboptimalColor;
        [Space, SerializeField]
        private Color backgroundOptimalColor;
        [SerializeField]
        private Color backgroundSuboptimalColor;

        [SerializeField]
        private Image highlightBackground;
        [SerializeField]
        private Image highlightBackgroundAdd;

        [Header("Training")]
        [SerializeField]
        private AutoLocalise trainingTitleText;

        [SerializeField]
        private TextSetter trainingSpriteText;

        [Space]
        [SerializeField]
        private GameObject monthBonusContainer;

        [SerializeField]
        private TextSetter monthBonusValueText;

        [Space]
        [SerializeField]
        private GameObject maxBonusContainer;

        [SerializeField]
        private TextSetter maxBonusValueText;

        [Space]
        [SerializeField]
        private GameObject trainingDurationContainer;

        [SerializeField]
        private TextSetter trainingDurationValueText;

        [Space]
        [SerializeField]
        private GameObject noTrainingObject;

        [SerializeField] 
        private bool showNoTrainingObject;

        [Header("Icons")]
        [SerializeField]
        private MissionPlanOverviewReward payloadReliability;

        [SerializeField]
        private MissionPlanOverviewReward launchReliability;

        [SerializeField]
        private MissionPlanOverviewReward missionReward;

        [SerializeField]
        private bool showTraits = true;

        [Header("Launch Effects")]
        [SerializeField]
        private LaunchUpgradeConstructionEffectElement effectTemplate;

        /// <summary>
        /// Created in AstroInitialise from effectTemplate, with copies placed under the template's
        /// parent.
        /// </summary>
        private SimplePooler<LaunchUpgradeConstructionEffectElement> effectPooler;

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            effectPooler = new SimplePooler<LaunchUpgradeConstructionEffectElement>(effectTemplate, effectTemplate.transform.parent);
            effectTemplate.gameObject.SetActive(false);
        }

        public override void SetMission(Mission mission)
        {
            // An early return leaves every field as it was for the previous mission.
            if(mission == null) return;

            if(mission != null)
            {
                // Only a positive launch turn counts as a chosen date; zero or below shows the
                // no-date tag and hides the modifier.
                if(mission.launchTurn > 0)
                {
                    dateText.tag = "MissionControl_LaunchInfo_Date";
                    dateText.variables.Set("date", Data.instance.FormatDate(Data.instance.GetDate(mission.launchTurn)));
                
                    launchModifierContainer.SetActive(true);
                    // The simulation's modifier for this recommendation and vehicle is converted
                    // to an int with the statically imported RoundToInt before display.
                    int launchModifier = RoundToInt(simulation.GetLaunchRecommendationModifiedValue(mission.launchRecommendation, mission.vehicle));
                    SetLaunchDateModifierVisuals(mission.launchRecommendation, launchModifier);
                }
                else
                {
                    dateText.tag = "MissionControl_LaunchInfo_NoDate";

                    launchModifierContainer.SetActive(false);
                }


                // set training
                Data.MissionTraining training = mission.ModifiedMissionTraining;
                // When the training type is None, the bonus and duration rows are hidden.
                if (training.type != Data.MissionTraining.EType.None)
                {
                    trainingTitleText.tag = training.TitleTag;
                    trainingSpriteText.text = Data.instance.GetMissionTrainingSpriteName(training);
                    trainingSpriteText.gameObject.SetActive(true);

                    monthBonusContainer.SetActive(true);
                    maxBonusContainer.SetActive(true);
                    trainingDurationContainer.SetActive(true);
                    // The max bonus is the monthly bonus times the maximum months, so 5 per month
                    // with 6 months shows "+30" through the PercentageValue format. The duration
                    // shows the chosen months, such as "x3", which can differ from MaxMonths.
                    monthBonusValueText.text = $"+{ScriptableObjectSingleton<Localisation>.instance.Localise("PercentageValue", "value", training.MonthBonus)}";
                    maxBonusValueText.text = $"+{ScriptableObjectSingleton<Localisation>.instance.Localise("PercentageValue", "value", (training.MonthBonus * training.MaxMonths))}";
                    trainingDurationValueText.text = $"x{training.months}";

                    noTrainingObject.SetActive(false);
                }
                else
                {
                    trainingTitleText.tag = "MissionControl_LaunchInfo_NoTraining";
                    trainingSpriteText.gameObject.SetActive(false);

                    monthBonusContainer.SetActive(false);
                    maxBonusContainer.SetActive(false);
                    trainingDurationContainer.SetActive(false);

                    // The placeholder for missing training appears only if showNoTrainingObject is
                    // set.
                    noTrainingObject.SetActive(showNoTrainingObject);
                }


                // Icons and effects are refreshed only for a non-null mission.
                SetIcons(mission, training);
                SetEffects(mission);
            }
        }

        /// <summary>
        /// The title tag is built from the enum name, so Optimal gives
        /// "MissionControl_LaunchInfo_LaunchModifier_Optimal". Every value other than Optimal gets
        /// the suboptimal colour. Only one colouring is applied, so in background mode the text
        /// colours are left untouched. The numeric value is shown and rewritten only when the
        /// window is not optimal.
        /// </summary>
        private void SetLaunchDateModifierVisuals(Data.LaunchRecommendation launchRecommendation, int launchModifier)
        {
            launchModifierTitle.tag = $"MissionControl_LaunchInfo_LaunchModifier_{launchRecommendation}";

            if (useBackgroundHighlight)
            {
                var backgroundColor = launchRecommendation == Data.LaunchRecommendation.Optimal ? backgroundOptimalColor : backgroundSuboptimalColor;
                highlightBackground.color = backgroundColor;
                highlightBackgroundAdd.color = backgroundColor;

            }
            else
            {
                var textColor = launchRecommendation == Data.LaunchRecommendation.Optimal ? textOptimalColor : textSuboptimalColor;
                launchModifierTitle.color = textColor;
                launchModifierValue.color = textColor;
            }

            highlightBackground.gameObject.SetActive(useBackgroundHighlight);
            highlightBackgroundAdd.gameObject.SetActive(useBackgroundHighlight);
            
            launchModifierValue.gameObject.SetActive(launchRecommendation != Data.LaunchRecommendation.Optimal);
            if(launchModifierValue.gameObject.activeSelf)
            {
                launchModifierValue.text = ScriptableObjectSingleton<Localisation>.instance.Localise("MissionControl_LaunchInfo_LaunchModifier_Value", "value", launchModifier);
            }
        }
        
        /// <summary>
        /// Each reliability icon is cleared when its payload or vehicle is missing. The reward icon
        /// follows the training type, with Support shown as PR; None and any other type clear it.
        /// </summary>
        private void SetIcons(Mission mission, Data.MissionTraining missionTraining)
        {
            if(mission.Payload != null)
            {
                payloadReliability.SetPayloadReliability(mission.agency, simulation, mission, mission.Payload);
            }
            else
            {
                payloadReliability.SetEmpty();
            }

            if(mission.vehicle != null)
            {
                launchReliability.SetLaunchReliability(agency, simulation, mission, mission.vehicle);
            }
            else
            {
                launchReliability.SetEmpty();
            }

            switch(missionTraining.type)
            {
                case Data.MissionTraining.EType.Funds:
                    SetModifiedReward(mission, ERewardType.Funds);
                    break;

                case Data.MissionTraining.EType.Support:
                    SetModifiedReward(mission, ERewardType.PR);
                    break;

                case Data.MissionTraining.EType.Science:
                    SetModifiedReward(mission, ERewardType.Science);
                    break;

                case Data.MissionTraining.EType.Diplomacy:
                    SetModifiedReward(mission, ERewardType.Diplomacy);
                    break;

                default:
                    missionReward.SetEmpty();
                    break;
            }
        }
        
        /// <summary>
        /// All pooled entries are freed first so repeated calls don't add to old ones. Then there
        /// is one entry per construction-trait effect and one for the vehicle upgrade. With
        /// showTraits off or no vehicle, the list stays empty.
        /// </summary>
        private void SetEffects(Mission mission)
        {
            effectPooler.FreeAll();

            if(showTraits && mission.vehicle != null)
            {
                if(mission.vehicle.ConstructionTrait != null)
                {
                    foreach(var effect in mission.vehicle.ConstructionTrait.Effects)
                    {
                        effectPooler.Get().Setup(client, mission, mission.vehicle.ConstructionTrait, effect);
                    }
                }

                if(mission.vehicle.vehicleUpgrade != null)
                {
                    effectPooler.Get().Setup(client, mission, mission.vehicle.vehicleUpgrade.effect);
                }
            }
        }

        /// <summary>
        /// Diplomacy passes its own modifier list and the joint mission's friendly agency, then
        /// returns early. Funds, Science and PR each pick their matching modifier list, and any
        /// other type passes null.
        /// </summary>
        private void SetModifiedReward(Mission mission, ERewardType type)
        {
            UnifiedMissionRewards rewards = mission.GetTotalMissionRewards(agency, astroController.simulation, true, false);

            if (type == ERewardType.Diplomacy)
            {
                missionReward.SetReward(agency, rewards, type, rewards.DiplomacyModifiers, mission.templateInstance.jointMission.friendlyAgency);
                return;
            }

            System.Collections.Generic.List<ValueModifier> modifierList = null;
            switch(type)
            {
                case ERewardType.Funds:
                    modifierList = rewards.FundsModifiers;
                    break;
                case ERewardType.Science:
                    modifierList = rewards.ScienceModifiers;
                    break;
                case ERewardType.PR:
                    modifierList = rewards.SupportModifiers;
                    break;
            }
            missionReward.SetReward(agency, rewards, type, modifierList);
        }        
    }
}
