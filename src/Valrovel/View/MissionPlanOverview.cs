/*
 * Fills the overview stage of the mission plan screen from a Mission: localised name and
 * description, difficulty, diplomacy and request info, duration, phase count, reward slots and
 * agency standings. SetMission is the entry point. A null mission hides the element; otherwise the
 * mission is stored for the schedule button and every part is refreshed. Reward slots come from a
 * pool built on a hidden template in AstroInitialise, so AstroInitialise must run before the first
 * SetMission. SetRewards frees all slots, fills one slot per applicable reward, then pads with
 * empty slots up to six.
 */
using System;
using System.Collections.Generic;
using Valrovel.Control;
using Valrovel.Model.Modifiers;
using Valrovel.View.Elements;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionPlanOverview : MissionPlanScreenElement
    {
        // Mission Info //

        [SerializeField] private AutoLocalise missionName;

        [SerializeField] private AutoLocalise missionDescription;

        [SerializeField] private MissionDifficultyRatingElement difficultyRating;

        // Mission Diplomacy //

        [Space] [SerializeField] private DiplomacyModifierSetterLegacy diplomaticMissionInfo;
        
        [SerializeField] private RequestModifierSetter requestMissionInfo;
        

        // Misc Details //

        [Space] [SerializeField] private MissionPlanOverviewInfoElement monthsRemainingInfo;

        [SerializeField] private MissionPlanOverviewInfoElement missionPhasesInfo;

        // Rewards //

        [Space] [SerializeField] private MissionPlanOverviewReward rewardTemplate;

        // Schedule //

        [Space] [SerializeField] private Button scheduleButton;


        // View Elements //

        public AgencyStandings agencyStandings;

        // Private Values //

        private Mission mission;

        /// <summary>
        /// Clones MissionPlanOverviewReward instances from rewardTemplate under the template's
        /// parent, with SetEmpty as the initialise step.
        /// </summary>
        private SimplePooler<MissionPlanOverviewReward> rewardsPooler;

        private List<GameEventLog.GameEvent> missionEvents = new List<GameEventLog.GameEvent>();

        public override void GamepadConfirmAction()
        {
        }

        public override void AstroInitialise(Controller astroController)
        {
            base.AstroInitialise(astroController);

            rewardsPooler = new SimplePooler<MissionPlanOverviewReward>(rewardTemplate,
                rewardTemplate.transform.parent, preAllocate: 0,
                initialise: reward => { reward.SetEmpty(); });

            // The template itself stays hidden, and only pooled copies display rewards.
            rewardTemplate.gameObject.SetActive(false);

            agencyStandings.Initialise();

            scheduleButton.onClick.AddListener(ExpandSchedule);
            GameEventLog.OnEventExpired += UpdateRecentEvents;
        }

        public override void SetMission(Mission mission)
        {
            // A null mission hides the element and keeps whichever mission was stored before.
            if (mission == null)
            {
                SetActive(false);
                return;
            }

            this.mission = mission;

            missionName.tag = mission.LocalisationTag();

            missionDescription.tag = mission.LocalisationTagDescription();

            // Difficulty is shown only for templates with at least one phase.
            if (mission.template.PhaseCount == 0)
            {
                difficultyRating.gameObject.SetActive(false);
            }
            else
            {
                difficultyRating.SetDifficultyRating(astroController.simulation.GetMissionDifficulty(mission));
                difficultyRating.gameObject.SetActive(true);
            }

            SetInfo(mission);

            SetRewards(mission);

            agencyStandings.RefreshMission(mission);

            // The schedule button is hidden for templates flagged IsSoundingRocking.
            scheduleButton.gameObject.SetActive(!mission.template.IsSoundingRocking);
        }

        private void SetInfo(Mission mission)
        {
            diplomaticMissionInfo.SetLong(mission.templateInstance);

            requestMissionInfo.Set(mission.templateInstance, mission.requestMissionType);

            monthsRemainingInfo.SetVariables("months", mission.Duration);

            // Shows at least 1, even for a template with no phases.
            missionPhasesInfo.SetVariables("value", Mathf.Max(1, mission.template.phases.Length));
        }

        private void SetRewards(Mission mission)
        {
            // Returns every pooled slot first, so switching missions leaves no slots from the
            // previous mission on screen.
            rewardsPooler.FreeAll();
            // Counts filled slots so the loop at the end can pad to six. With 4 filled, two empty
            // slots are appended; with six or more, none are.
            int rewardsAdded = 0;
            // Counts a slot only when SetReward reports that it was filled.
            void AddReward(bool hasReward)
            {
                if (hasReward) rewardsAdded++;
            }

            UnifiedMissionRewards rewards = mission.GetTotalMissionRewards(agency, astroController.simulation, true, false, false);

                // Each resource gets a slot only when its total is positive. Diplomacy also needs
                // a joint mission, whose friendly agency supplies the icon.
                if (rewards.Support > 0)
                    AddReward(rewardsPooler.Get().SetReward(agency, rewards, ERewardType.PR, rewards.SupportModifiers));

                if (rewards.Science > 0)
                    AddReward(rewardsPooler.Get().SetReward(agency, rewards, ERewardType.Science, rewards.ScienceModifiers));

                if (mission.IsJointMission && rewards.Diplomacy > 0)
                {
                    AddReward(rewardsPooler.Get().SetReward(agency, rewards, ERewardType.Diplomacy, rewards.DiplomacyModifiers,
                        mission.templateInstance.jointMission.friendlyAgency));
                }

                if (rewards.Funds > 0)
                    AddReward(rewardsPooler.Get().SetReward(agency, rewards, ERewardType.Funds, rewards.FundsModifiers));
            

            // Mars readiness slots appear only after the agency has unlocked Mars preparation.
            if (simulation.HasAgencyUnlockedMarsPreparation(agency))
            {

                ModifiedMarsReadiness modifiedMarsReadinessRewards = mission.GetModifiedMarsReadinessRewards( agency, simulation);

                // Experience is gated on the template's base value but displayed from the modified
                // value. A slot is added only if the resulting percentage is still positive.
                if (mission.template.marsReadinessExperience.value > 0.0f)
                {
                    Data.MarsReadiness.Experience experience = new Data.MarsReadiness.Experience
                    {
                        value = modifiedMarsReadinessRewards.Experience
                    };
                    if (experience.GetPercentage() > 0)
                    {
                        rewardsPooler.Get().SetMarsReadinessExperience(agency, experience, modifiedMarsReadinessRewards.ExperienceModifiers);
                        rewardsAdded++;
                    }
                }

                // Preparation is shown only for templates marked as Mars preparation missions, and
                // only with a positive percentage.
                if (mission.template.isMarsPreparationMission)
                {
                    Data.MarsReadiness.Preparation preparation = new Data.MarsReadiness.Preparation
                    {
                        value = modifiedMarsReadinessRewards.Preparation
                    };
                    if (preparation.GetPercentage() > 0)
                    {
                        rewardsPooler.Get().SetMarsReadinessPreparation(agency, preparation, modifiedMarsReadinessRewards.PreparationModifiers);
                        rewardsAdded++;
                    }
                }
            }

            // Non-request missions can show a milestone rank and an installation. Request missions
            // may instead show a vehicle upgrade reward.
            if (!mission.IsRequestMission)
            {
                int rank = MissionProgress.GetAgencyRank(agency, mission);
                // SetMilestoneRank fills only ranks 1 to 3. A rank of 0 or below passes this check
                // and is counted, but its slot stays empty.
                if (rank <= 3)
                {
                    rewardsPooler.Get().SetMilestoneRank(agency, mission, rank);
                    rewardsAdded++;
                }

                if (mission.template.IsInstallationMission)
                {
                    rewardsPooler.Get().SetSpaceStation(agency, mission.template.installationId);
                    rewardsAdded++;
                }
            }
            else if( mission.templateInstance.HasVehicleUpgradeReward)
            {
                // Looks up the upgrade by id in gamedata. If no id matches, no slot is added.
                Data.VehicleUpgrade vehicleUpgrade = Array.Find( astroController.simulation.gamedata.vehicleUpgrades, upgrade =>
                {
                    return upgrade.id == mission.templateInstance.vehicleUpgradeRewardId;
                } );
                if (vehicleUpgrade != null)
                {
                    // The upgrade icon uses the friendly agency's type on joint missions,
                    // otherwise Agency.Type.None.
                    rewardsPooler.Get()
                        .SetVehicleUpgrade(vehicleUpgrade,
                            mission.IsJointMission ? mission.templateInstance.jointMission.friendlyAgency.type : Agency.Type.None);
                    rewardsAdded++;
                }
            }

            while (rewardsAdded++ < 6) rewardsPooler.Get().SetEmpty();
        }

        /// <summary>
        /// Reports the overview stage as complete for every mission.
        /// </summary>
        public override bool IsStageComplete(Mission mission)
        {
            return true;
        }

        private void UpdateRecentEvents(GameEventLog.GameEvent @event)
        {
        }

        private void ExpandSchedule()
        {
            // Opens the schedule screen for the mission last passed to SetMission, together with
            // the current MissionControl state.
            MissionScheduleScreen.Open(mission, MissionControl.State);
        }
    }
}
