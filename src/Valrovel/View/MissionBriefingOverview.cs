/*
 * Fills the briefing's overview tab for one mission: description, diplomacy and request modifiers,
 * crew, installations, rewards, penalties, Mars readiness and milestones. The screen passed to
 * Populate supplies the agency and simulation that the reward setters need. The two section
 * headers are shown only when their setters report content.
 */
using Valrovel.View.Elements;
using UnityEngine;

namespace Valrovel.View
{
    public class MissionBriefingOverview : MonoBehaviour
    {
        [Header("Text Content")]
        [SerializeField]
        private AutoLocalise missionDescription;

        [Header("Setters")]
        [SerializeField]
        private CrewSetter crewSetter;
        [SerializeField]
        private MissionRewardsSetter rewards;
        [SerializeField]
        private MissionRewardsSetter penalties;
        [SerializeField]
        private MilestoneRewardsSetter milestoneRewards;
        [SerializeField]
        private MarsReadinessRewardsSetter marsRewardsSetter;
        [SerializeField]
        private RequestModifierSetter requestSetter;
        [SerializeField]
        private DiplomacyModifierSetterLegacy diplomacySetter;
        [SerializeField]
        private InstallationRewardsSetter installationSetter;

        [Header("Headers")]
        [SerializeField]
        private GameObject penaltiesHeader;
        [SerializeField]
        private GameObject modifiersHeader;

        private Mission currentMission;
        /// <summary>
        /// Reset on every Populate, and the setters read agency and Sim through it, so Populate
        /// must receive the owning screen.
        /// </summary>
        private MissionBriefingScreen mainScreen;

        public void Populate(MissionBriefingScreen screen, Mission mission)
        {
            mainScreen = screen;
            currentMission = mission;

            // Each modifier setter runs regardless of the other, and the header shows if either
            // returns true.
            bool hasModifiers = false;

            SetupText();
            hasModifiers |= diplomacySetter.Set(currentMission.templateInstance);
            hasModifiers |= requestSetter.Set(currentMission.templateInstance, currentMission.requestMissionType);
            crewSetter.Populate(currentMission.template);
            installationSetter.Set(mainScreen.agency, mainScreen.Sim, mission);
            SetupTotalRewards();
            SetupMarsReadiness();
            SetupMilestones();

            modifiersHeader.SetActive(hasModifiers);
        }

        private void SetupText()
        {
            missionDescription.tag = currentMission.LocalisationTagDescription();
        }

        private void SetupTotalRewards()
        {
            rewards.PopulateRewards(mainScreen.agency, mainScreen.Sim, currentMission);
            // The penalties header follows whether any penalty was populated.
            bool hasPenalty = penalties.PopulatePenalties(currentMission);

            penaltiesHeader.SetActive(hasPenalty);
        }

        private void SetupMarsReadiness()
        {
            marsRewardsSetter.Populate(mainScreen.agency, mainScreen.Sim, currentMission);
        }

        private void SetupMilestones()
        {
            // Request missions skip milestones and hide that section; otherwise milestones are
            // read from the mission's template.
            if (currentMission.templateInstance.isRequestMission)
            {
                milestoneRewards.gameObject.SetActive(false);
            }
            else
            {
                milestoneRewards.Populate(currentMission.template);
            }
        }
    }
}
