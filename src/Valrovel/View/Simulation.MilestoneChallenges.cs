/*
 * Computes reward, penalty and Mars readiness breakdowns for missions, and runs the cycle of
 * milestone challenges for each agency. GetNewMilestoneChallenge copies a challenge from game data
 * onto the agency. To choose it, it screens candidates through ValidateMilestoneChallenge, which
 * can write MissionID and rivalAgency into the data entry it checks; those values are then copied
 * onto the agency's instance. CheckMilestoneChallengeCompleted and MissionWasMilestoneChallenge
 * read that active challenge against agency.challengeTasksCompleted and finished missions.
 * SetMilestoneChallengeReward fixes the reward kind and era-based amounts, and
 * GetMilestoneChallengeReward pays them out. All challenge state lives on Agency fields such as
 * activeMilestoneChallenge, previousMilestoneChallenge, challengeTasksCompleted,
 * milestoneChallengeTurnsElapsed, hasNewChallenge and allMilestoneChallengesComplete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valrovel.TechTrees;
using Valrovel.Model;
using Valrovel.Model.AstronautTraits;
using Valrovel.Model.MilestoneChallenge;

using System.Linq;
using Valrovel.Common.Utilities;
using Valrovel.TechTrees.Runtime;
using Valrovel.Model.Modifiers;

namespace Valrovel.View
{
    public partial class Simulation
    {
        /// <summary>
        /// Gets the mission bonus percentage granted for completing a specific task
        /// </summary>
        public static float GetTieredMissionBonusModifier(Mission mission, int completedTasks)
        {
            float modifier = 0f;
            // Half of the completed fraction of the current phase's tasks, scaled to percentage
            // points and rounded by RoundToNearestInt(5). The float cast keeps 3/4 from becoming
            // integer 0. For example, 3 of 4 tasks gives 0.5 * 0.75 * 100 = 37.5 before rounding,
            // and 50 when every task is done.
            modifier = ((0.5f * ((float)completedTasks / mission.currentPhase.tasks.Length)) * 100f).RoundToNearestInt(5);
            // Converts the rounded percentage points back to a fraction, so the result is at most
            // about 0.5.
            modifier = modifier / 100;

            return modifier;
        }

        private void GetTurnsRemainingBonuses(int turnsRemaining, float multiplier, ModifiedMissionRewards rewards)
        {
            // Float zero is tested with Approximately, and when no turns remain there is no bonus
            // to add, so the rewards are left untouched.
            if (Mathf.Approximately(multiplier, 0f) || turnsRemaining == 0)
            {
                return;
            }

            // Each of the four rewards gets the same percentage modifier, multiplier *
            // turnsRemaining, taken against its own base and tagged with the EfficiencyTest type
            // name. For example, a multiplier of 0.05 with 3 turns left passes 0.15 for Funds,
            // Science, Support and Diplomacy alike.
            rewards.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, rewards.BaseFunds, (multiplier * turnsRemaining), Data.MissionTemplate.RequestMissionType.EType.EfficiencyTest.ToString(), EPolarity.Positive));
            rewards.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, rewards.BaseScience, (multiplier * turnsRemaining), Data.MissionTemplate.RequestMissionType.EType.EfficiencyTest.ToString(), EPolarity.Positive));
            rewards.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, rewards.BaseSupport, (multiplier * turnsRemaining), Data.MissionTemplate.RequestMissionType.EType.EfficiencyTest.ToString(), EPolarity.Positive));
            rewards.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, rewards.BaseDiplomacy, (multiplier * turnsRemaining), Data.MissionTemplate.RequestMissionType.EType.EfficiencyTest.ToString(), EPolarity.Positive));
        }

        public float GetAgencyTurnRewardPercentage(Agency agency, Mission mission)
        {
            return 0f;
        }

        /// <summary>
        /// Convenience overload that starts expertise and preparation at zero, so only the
        /// experience value and its modifiers matter.
        /// </summary>
        public ModifiedMarsReadiness GetModifiedAgencyMarsReadiness(Agency agency, Mission mission, float experience)
        {
            var expertise = 0f;
            var preparation = 0f;
            
            return GetModifiedAgencyMarsReadiness(agency, mission, experience, expertise, preparation);
        }

        public ModifiedMarsReadiness GetModifiedAgencyMarsReadiness(Agency agency, Mission mission, float experience, float expertise, float preparation)
        {
            // The three base values are stored first. Every modifier added below goes to
            // Experience only, so expertise and preparation keep their base values here.
            ModifiedMarsReadiness modifiedReadiness = new ModifiedMarsReadiness(experience, expertise, preparation);

            var rMission = mission.requestMissionType;
            if (rMission != null)
            {
                var rExperience = rMission.GetValue(true);
                // Only a MarsTechTest request adds its GetValue(true) amount to experience; other
                // request types add nothing in this method.
                switch (rMission.type)
                {
                    case Data.MissionTemplate.RequestMissionType.EType.MarsTechTest:
                        modifiedReadiness.AddModifier(ModifiedMarsReadiness.EReward.Experience, new ValueModifier(EModifierSource.RequestMission, rExperience, rMission.type.ToString(), EPolarity.Positive));
                        break;
                }
            }

            // Each crew member with a MarsExperience trait adds a separate modifier, so two such
            // astronauts add two entries, each labelled with its trait's localisation tag.
            foreach( var astronaut in mission.astronauts)
            {
                if (astronaut.Trait.Type == AstronautTrait.EffectType.MarsExperience)
                {
                    modifiedReadiness.AddModifier(ModifiedMarsReadiness.EReward.Experience, new ValueModifier(EModifierSource.Crew, astronaut.Trait.Value, astronaut.Trait.LocalisationTag(), EPolarity.Positive));
                }
            }

            var buildingModifier = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Mars_Experience);
            // A zero building strength is skipped, so no empty building entry appears in the
            // breakdown.
            if (buildingModifier != 0)
            {
                modifiedReadiness.AddModifier(ModifiedMarsReadiness.EReward.Experience, new ValueModifier(EModifierSource.BuildingEffect, buildingModifier));
            }

            return modifiedReadiness;
        }

        public ModifiedMissionRewards GetModifiedAgencyMissionPenalties(Agency agency, Mission mission, Data.MissionTemplate.MissionPenalty basePenalties)
        {
            // Builds the penalty breakdown for a failed mission from the template's base
            // penalties.
            ModifiedMissionRewards modifiedRewards = new ModifiedMissionRewards(basePenalties);

            // AI agencies scale by the AI difficulty multiplier and players by the resource
            // difficulty multiplier. This is applied to the base values before any modifier below
            // is added, since those modifiers read the Base properties.
            float difficultyModifier = agency.isAI ? gamedata.rules.aiMissionPenaltyMultiplier.Get(universe.scenarioModification.aiDifficulty) : gamedata.rules.playerMissionPenaltyMultiplier.Get(universe.scenarioModification.resourceDifficulty);
            modifiedRewards.ModifyAllBaseValues(difficultyModifier);

            var mRequest = mission.requestMissionType;
            if (mRequest != null)
            {
                // The request value is negated, so a Publicised request changes the support
                // penalty by that percentage with the opposite sign of GetValue.
                var rSupportPenalty = mRequest.GetValue(false, out _) * -1;

                switch (mRequest.type)
                {
                    case Data.MissionTemplate.RequestMissionType.EType.Publicised:
                        modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.RequestMission, EModifierCalc.Percentage, modifiedRewards.BaseSupport, rSupportPenalty, mRequest.type.ToString(), EPolarity.Positive));
                        break;
                }
            }

            if (mission.IsJointMission)
            {
                // Building strength is stored in percentage points, and dividing by 100 makes it a
                // fraction. A strength of 25 gives 0.25 of each base penalty. Unlike the shuttle
                // case, there is no zero check, so joint missions always get these four entries.
                float bMultiplier = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Joint_Mission_Penalties) / 100f;
                modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Funds, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, modifiedRewards.BaseFunds, bMultiplier));
                modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Science, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, modifiedRewards.BaseScience, bMultiplier));
                modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, modifiedRewards.BaseSupport, bMultiplier));
                modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Diplomacy, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, modifiedRewards.BaseDiplomacy, bMultiplier));
            }

            if (mission.vehicle != null)
            {
                if (mission.vehicle.isShuttle)
                {
                    var bEffectModifier = this.GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Shuttle_Support_Reward);
                    // A zero strength is skipped so that shuttles without the building effect get
                    // no empty support entry.
                    if (bEffectModifier != 0 )
                    {
                        modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, modifiedRewards.BaseSupport, bEffectModifier / 100f));
                    }
                }
                // The NoSupportPenalty upgrade removes the support penalty entirely through
                // PreventReward, whatever support modifiers were added above.
                if (mission.vehicle.vehicleUpgrade != null && mission.vehicle.vehicleUpgrade.effect.type == Data.VehicleUpgrade.Effect.EType.NoSupportPenalty)
                {
                    modifiedRewards.PreventReward(ModifiedMissionRewards.EReward.Support);
                }
            }

            foreach(var adjustment in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.PublicSupportLostForFailedMissions))
            {
                // Each matching agency trait adds its own support modifier, either percentage or
                // flat depending on isPercentageMultiplier, with the trait's own id and polarity.
                modifiedRewards.AddModifier(ModifiedMissionRewards.EReward.Support, new ValueModifier(EModifierSource.AgencyTrait, adjustment.isPercentageMultiplier ? EModifierCalc.Percentage : EModifierCalc.Flat, modifiedRewards.BaseSupport, adjustment.value, adjustment.id, adjustment.ModifierPolarity));
            }

            foreach (var adjustment in agency.GetAgencyTraits(Data.AgencyTrait.EAgencyTrait.NoSupportPenaltyForFailedMissions))
            {
                // The trait's values are not read. One or several
                // NoSupportPenaltyForFailedMissions traits have the same effect of preventing the
                // support penalty.
                modifiedRewards.PreventReward(ModifiedMissionRewards.EReward.Support);
            }

            return modifiedRewards;
        }

       
       // Overload for things that don't care about the breakdown
        private int GetModifiedMissionDiplomacyPenalty(Agency agency, Mission mission)
        {
            List<ValueModifier> modifiers;
            return GetModifiedMissionDiplomacyPenalty(agency, mission, out modifiers);
        }

        /// <summary>
        /// Starts from the template's base diplomacy penalty and fills modifiers with the breakdown
        /// that callers can show. The list stays empty for missions that are not joint missions.
        /// </summary>
        private int GetModifiedMissionDiplomacyPenalty(Agency agency, Mission mission, out List<ValueModifier> modifiers)
        {
            modifiers = new List<ValueModifier>();

            var penalty = mission.template.missionPenalty.diplomacy;
            
            if (mission.IsJointMission)
            {
                float jointMissionModifier = GetAgencyBuildingEffectStrength(agency, Data.Effect.Type.Joint_Mission_Penalties) / 100f;
                // Same joint-mission building percentage as in GetModifiedAgencyMissionPenalties,
                // here taken against the diplomacy base only. A strength of 20 gives a modifier of
                // 0.2 of the penalty.
                modifiers.Add(new ValueModifier(EModifierSource.BuildingEffect, EModifierCalc.Percentage, penalty, jointMissionModifier));
            }
            // The result is the base penalty plus whatever GetModifiersSum totals over the list;
            // with no modifiers, the base is returned unchanged.
            return penalty + GetModifiersSum(modifiers);
        }

        private void GetNewMilestoneChallenge(Agency agency)
        {
            // Without challenge data there is nothing to pick, and the agency's state is left
            // alone.
            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0)
                return;

            // A challenge still in progress is never replaced. A new one is only assigned when
            // there is none, or the current one is no longer Incomplete.
            if (agency.activeMilestoneChallenge != null && agency.activeMilestoneChallenge.Status == MilestoneChallenge.EStatus.Incomplete)
                return;

            if (agency.activeMilestoneChallenge == null) // This is the first rival challenge.
            {
                // The first challenge is always the first entry in gamedata.milestoneChallenges. A
                // new instance is built from its fields so that status changes on the agency do
                // not write to the data entry. This path does not set MissionID, rivalAgency or
                // previousMilestoneChallenge.
                MilestoneChallenge newChallenge = gamedata.milestoneChallenges.FirstOrDefault<MilestoneChallenge>();
                agency.activeMilestoneChallenge = new MilestoneChallenge(newChallenge.Id, newChallenge.Type, newChallenge.Level, newChallenge.MilestoneCount, newChallenge.RankToAchieve, newChallenge.TurnLimit, newChallenge.nodeDistanceLimit, newChallenge.EraFundsReward, newChallenge.EraScienceReward, newChallenge.EraScienceReduction);
                agency.activeMilestoneChallenge.Status = MilestoneChallenge.EStatus.Incomplete;
                agency.activeMilestoneChallenge.ChallengeIsNew = true;
                // Progress and turn counters restart for the new challenge, and a human player's
                // pending deadline entry is removed from the upcoming event log.
                agency.challengeTasksCompleted = 0;
                agency.milestoneChallengeTurnsElapsed = 0;
                if (!agency.isAI)
                {
                    EventLog.RemoveUpcoming("MilestoneChallenge_Deadline");
                }
                agency.hasNewChallenge = true;
                return;
            }
            var cChallenge = agency.activeMilestoneChallenge;
            List<MilestoneChallenge> possibleChallenges = new List<MilestoneChallenge>();
            Dictionary<MilestoneChallenge, bool> validatedChallenges = new Dictionary<MilestoneChallenge, bool>();

            // Candidates are challenges above the current level, or any max-level challenge once
            // the current one is itself at max level, so the pool never goes backwards in level.
            foreach (MilestoneChallenge mChallenge in Data.instance.milestoneChallenges)
            {
                if (mChallenge.Level > cChallenge.Level || (cChallenge.Level == mChallenge.MaxLevel && mChallenge.Level == mChallenge.MaxLevel)) 
                {
                    // Guards against repeated entries in the data array. This matters because the
                    // dictionary Add calls below would throw on a duplicate key.
                    if (!possibleChallenges.Contains(mChallenge))
                    {
                        possibleChallenges.Add(mChallenge);
                    }
                }
            }

            // First tier: a challenge of a different type exactly one level up. For example, from
            // a level 2 CompleteMilestones challenge, only level 3 challenges of other types are
            // tried here.
            foreach (MilestoneChallenge mChallenge in possibleChallenges)
            {
                if (mChallenge.Type != cChallenge.Type && mChallenge.Level == cChallenge.Level + 1)
                {
                    // Validation can store MissionID and rivalAgency on the data entry itself, and
                    // these are copied onto the agency's instance later.
                    if (ValidateMilestoneChallenge(mChallenge, agency)) // If one of them is true add it to possible validated challenges.
                        validatedChallenges.Add(mChallenge, true);
                }
            }
            // Second tier, used only if the first found nothing: a different type two levels up,
            // or at max level.
            if (validatedChallenges.Count == 0)
            {
                foreach (MilestoneChallenge mChallenge in possibleChallenges)
                {
                    if (mChallenge.Type != cChallenge.Type)
                    {
                        if (mChallenge.Level == cChallenge.Level + 2 || mChallenge.Level == mChallenge.MaxLevel)
                        {
                            if (ValidateMilestoneChallenge(mChallenge, agency))
                                validatedChallenges.Add(mChallenge, true);
                        }
                    }
                }
            }
            // Third tier: any max-level challenge other than the current id, whatever its type.
            // The fourth tier below drops even that limit and allows any max-level challenge.
            if (validatedChallenges.Count == 0)
            {
                foreach (MilestoneChallenge mChallenge in possibleChallenges)
                {
                    if (mChallenge.Id != cChallenge.Id && mChallenge.Level == mChallenge.MaxLevel)
                    {
                        if (ValidateMilestoneChallenge(mChallenge, agency))
                            validatedChallenges.Add(mChallenge, true);
                    }
                }
                if (validatedChallenges.Count == 0)
                {
                    foreach (MilestoneChallenge mChallenge in possibleChallenges)
                    {
                        if (mChallenge.Level == mChallenge.MaxLevel)
                        {
                            if (ValidateMilestoneChallenge(mChallenge, agency))
                                validatedChallenges.Add(mChallenge, true);
                        }
                    }
                }
            }
            if (validatedChallenges.Count > 0)
            {
                // One validated candidate is picked at random. Its instance is rebuilt like the
                // first challenge, but it also carries the MissionID and rivalAgency that
                // validation stored on the data entry.
                MilestoneChallenge newChallenge = validatedChallenges.RandomElement().Key; // Grab a random viable milestone challenge with a random path.
                MilestoneChallenge challenge = new MilestoneChallenge(newChallenge.Id, newChallenge.Type, newChallenge.Level, newChallenge.MilestoneCount, newChallenge.RankToAchieve, newChallenge.TurnLimit, newChallenge.nodeDistanceLimit, newChallenge.EraFundsReward, newChallenge.EraScienceReward, newChallenge.EraScienceReduction);
                challenge.Status = MilestoneChallenge.EStatus.Incomplete;
                challenge.MissionID = newChallenge.MissionID;
                challenge.rivalAgency = newChallenge.rivalAgency;
                // The finished challenge is kept as previousMilestoneChallenge before the new one
                // takes its place.
                agency.previousMilestoneChallenge = agency.activeMilestoneChallenge;
                agency.activeMilestoneChallenge = challenge;
                agency.activeMilestoneChallenge.ChallengeIsNew = true;
                agency.challengeTasksCompleted = 0;
                agency.milestoneChallengeTurnsElapsed = 0;
                if (!agency.isAI)
                {
                    EventLog.RemoveUpcoming("MilestoneChallenge_Deadline");
                }
                agency.hasNewChallenge = true;
                return;
            }
            else // If no challenges are available then set this bool to true.
            {
                // Once this flag is set, CheckMilestoneChallengeCompleted and
                // MissionWasMilestoneChallenge return false from then on.
                agency.allMilestoneChallengesComplete = true;
            }
        }

        /// <summary>
        /// Decides whether a candidate challenge can be offered to the agency right now. On success
        /// for the named and rival types, it writes MissionID, and rivalAgency for the rival type,
        /// onto newChallenge.
        /// </summary>
        public bool ValidateMilestoneChallenge(MilestoneChallenge newChallenge, Agency agency)
        {
            TechTreeData techTree = null;

            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0)
                return false;

            List<string> incompleteMilestones = new List<string>();
            List<string> validMilestones = new List<string>();
            // Collects every milestone the agency has not completed; the checks below for
            // count-based types measure against this list.
            foreach (Data.Milestone milestone in Data.instance.milestones)
            {
                if (!HasAgencyCompletedMilestone(agency, milestone.id))
                    incompleteMilestones.Add(milestone.id);
            }
            if (incompleteMilestones.Count < 1) // If no milestones left to complete then this challenge is not valid.
            {
                return false;
            }

            if (techTree == null)
            {
                // If there is more than one Missions tree, the last one in the array is used.
                for (int i = 0; i < gamedata.techTrees.Length; i++)
                {
                    if (gamedata.techTrees[i].type == TechTrees.TechTree.Type.Missions)
                    {
                        techTree = gamedata.techTrees[i];
                    }
                }
            }

            // Filter out milestones that cant currently be unlocked.
            foreach (string milestone in incompleteMilestones)
            {
                // The Mars final mission milestone is never offered as a challenge target.
                if (!string.Equals(milestone, "milestone_mars_final_mission", StringComparison.OrdinalIgnoreCase))
                {
                    // Count-based types accept any incomplete milestone. The other types need a
                    // milestone whose research is not done and that is at most nodeDistanceLimit
                    // nodes from being unlockable. With a limit of 2, a milestone 3 nodes away is
                    // left out.
                    if (newChallenge.Type == MilestoneChallenge.EType.CompleteMilestones || newChallenge.Type == MilestoneChallenge.EType.CompleteMilestonesAtRank)
                        validMilestones.Add(milestone);
                    else if (techTree.NodesUntilUnlockable(agency, this, milestone) <= newChallenge.nodeDistanceLimit && !agency.HasCompletedResearch(milestone))
                    {
                        Debug.Log($"Added valid milestone {milestone} the node distance limit on the challenge is {newChallenge.nodeDistanceLimit} and there are {techTree.NodesUntilUnlockable(agency, this, milestone)} nodes until it is unlockable");
                        validMilestones.Add(milestone);
                    }
                }
            }

            if (validMilestones.Count == 0)
            {
                Debug.Log($"After checking research tree valid milestone count is 0 returning false");
                return false;
            }

            // One target is picked at random on each call, so calling again for the same challenge
            // can choose a different milestone. The named and rival checks below all use this
            // single target.
            string targetMilestoneID = validMilestones.RandomElement();
            TechNodeData activeResearch = agency.ActiveResearchNode;
            // The target must map to a mission template through primaryMilestone; without one, the
            // challenge is rejected and an error is logged.
            Data.MissionTemplate targetMission = Array.Find(Data.instance.missionTemplates, m => m.primaryMilestone == targetMilestoneID);
            if (targetMission == null)
            {
                Debug.LogError("Milestone mission is null, this should not happen");
                return false;
            }

            MilestoneChallenge activeMilestoneChallenge = agency.activeMilestoneChallenge;

            // Now we check the criterion on each challenge type to see if the generated milestone meets.
            if (newChallenge.Type == MilestoneChallenge.EType.CompleteMilestones && incompleteMilestones.Count >= newChallenge.MilestoneCount)
            {
                return true;
            }

            // Counts incomplete milestones where the agency's rank is at or below RankToAchieve.
            // If there are too few, no later branch matches this type and the method returns
            // false.
            if (newChallenge.Type == MilestoneChallenge.EType.CompleteMilestonesAtRank)
            {
                int validMilestonesCount = 0;
                for (int i = 0; i < incompleteMilestones.Count; i++)
                {
                    if (GetAgencyMilestoneRank(agency, incompleteMilestones[i]) <= newChallenge.RankToAchieve)
                        validMilestonesCount++;
                }

                if (validMilestonesCount >= newChallenge.MilestoneCount)
                {
                    // For single-milestone challenges, a mission already in its last phase that
                    // ends within TurnBuffer turns rejects the challenge. For example, a final
                    // phase turn of 12 at turn 10 with a buffer of 3 gives 2 < 3, which rejects.
                    if (newChallenge.MilestoneCount == 1)
                    {
                        foreach (Mission m in agency.missions)
                        {
                            if (m.IsLastPhase && m.GetPhaseTurn(m.template.PhaseCount - 1) - universe.turn < newChallenge.TurnBuffer)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }

            // Rejected if the agency already has a mission built from the target template. Note
            // that MissionID holds a milestone id, which MissionWasMilestoneChallenge compares
            // against primaryMilestone.
            if (newChallenge.Type == MilestoneChallenge.EType.CompleteMilestoneNamed && !HasAgencyCompletedMilestone(agency, targetMilestoneID))
            {
                foreach (Mission m in agency.missions)
                {
                    if (m.template.id == targetMission.id)
                        return false;
                }
                newChallenge.MissionID = targetMilestoneID;
                return true;
            }

            if (newChallenge.Type == MilestoneChallenge.EType.CompleteMilestoneNamedAtRank)
            {
                // Rejected if any agency in the universe has a rank for the target above
                // RankToAchieve, or has completed research with the target's id, or if this agency
                // already runs the target mission.
                foreach (Agency a in universe.agencies)
                {
                    if (GetAgencyMilestoneRank(a, targetMission.primaryMilestone) > newChallenge.RankToAchieve || (a.HasCompletedResearch(targetMilestoneID)))
                        return false;
                    foreach (Mission m in agency.missions)
                    {
                        if (m.template.id == targetMission.id)
                            return false;
                    }
                }

                newChallenge.MissionID = targetMilestoneID;
                return true;
            }

            if (newChallenge.Type == MilestoneChallenge.EType.CompleteMilestoneBeforeAgency)
            {
                // Starts at 100, so only agencies with diplomacy status points strictly below 100
                // can become the rival.
                Agency fastestAgency = null;
                int currentScore = 100;
                Dictionary<Agency, int> agencyDiplomacyScores = new Dictionary<Agency, int>();
                agencyDiplomacyScores.Clear();

                if (HasAgencyCompletedMilestone(agency, targetMilestoneID) || agency.HasCompletedResearch(targetMission.id))
                    return false;

                foreach (Agency otherAgency in universe.agencies)
                {
                    if (otherAgency != agency && !agencyDiplomacyScores.ContainsKey(otherAgency))
                    {
                        // Scores are this agency's diplomacy status points toward each other
                        // agency; the agency itself is excluded.
                        agencyDiplomacyScores.Add(otherAgency, GetDiplomacy(agency, otherAgency).statusPoints);
                    }
                }

                // The rival is the eligible agency with the lowest score. With scores of 40 and
                // 70, the 40 agency is chosen, and on a tie the first one seen is kept. Agencies
                // that have already completed the target, or are actively researching its mission,
                // are skipped.
                foreach (Agency otherAgency in agencyDiplomacyScores.Keys)
                {
                    if (!HasAgencyCompletedMilestone(otherAgency, targetMilestoneID) && !otherAgency.HasCompletedResearch(targetMission.id))
                    {
                        if (otherAgency.activeResearch != null)
                        {
                            if (otherAgency.activeResearch.id == targetMission.id)
                            {
                                continue;
                            }
                        }

                        if (otherAgency != agency)
                        {
                            if (agencyDiplomacyScores[otherAgency] < currentScore)
                            {
                                fastestAgency = otherAgency;
                                currentScore = agencyDiplomacyScores[otherAgency];
                            }
                        }
                    }
                }
                // A last check rejects the challenge when no rival was found, or when the rival or
                // this agency has already reached the target. Otherwise the rival and the target
                // milestone are stored on the challenge.
                if (fastestAgency == null || fastestAgency == agency || HasAgencyCompletedMilestone(fastestAgency, targetMilestoneID) || HasAgencyCompletedResearch(agency, targetMission.id) || (fastestAgency.activeResearch != null && fastestAgency.activeResearch.id == targetMilestoneID))
                {
                    return false;
                }
                else
                {
                    newChallenge.rivalAgency = fastestAgency;
                    newChallenge.MissionID = targetMilestoneID;
                    return true;
                }
            }

            // Any other type, or a type whose conditions failed above, is not valid.
            return false;
        }

        public bool CheckMilestoneChallengeCompleted(Agency agency, bool isPopup = false)
        {
            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0)
                return false;

            if (agency.allMilestoneChallengesComplete)
                return false;

            MilestoneChallenge activeMilestoneChallenge = agency.activeMilestoneChallenge;

            // Success needs challengeTasksCompleted to equal MilestoneCount exactly, and only then
            // is the status set to Succeeded. With isPopup, being one short also returns true but
            // leaves the status unchanged. For MilestoneCount 3, a count of 3 succeeds, and a
            // count of 2 returns true only for a popup.
            if (agency.challengeTasksCompleted == activeMilestoneChallenge.MilestoneCount)
            {
                agency.activeMilestoneChallenge.Status = MilestoneChallenge.EStatus.Succeeded;
                return true;
            }
            else if (isPopup && agency.challengeTasksCompleted == (activeMilestoneChallenge.MilestoneCount - 1))
                return true;

            return false;
        }

        public bool MissionWasMilestoneChallenge(Agency agency, Mission mission)
        {
            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0)
                return false;

            if (agency.activeMilestoneChallenge == null)
                return false;

            if (agency.allMilestoneChallengesComplete)
                return false;

            MilestoneChallenge activeMilestoneChallenge = agency.activeMilestoneChallenge;

            // Only a mission finishing its last phase, and not a request mission, can count toward
            // a challenge.
            if (mission.IsLastPhase && !mission.IsRequestMission)
            {
                switch(activeMilestoneChallenge.Type)
                {
                    // Any such mission counts for CompleteMilestones; the other types also check
                    // rank, the target milestone, or both.
                    case MilestoneChallenge.EType.CompleteMilestones:
                        return true;
                    case MilestoneChallenge.EType.CompleteMilestonesAtRank:
                        if (GetAgencyMilestoneRank(agency, mission.template.primaryMilestone) <= activeMilestoneChallenge.RankToAchieve)
                            return true;
                        break;
                    // Named and rival challenges both count only the mission whose primary
                    // milestone matches the stored MissionID.
                    case MilestoneChallenge.EType.CompleteMilestoneNamed:
                    case MilestoneChallenge.EType.CompleteMilestoneBeforeAgency:
                        if (mission.template.primaryMilestone == activeMilestoneChallenge.MissionID)
                            return true;
                        break;
                    case MilestoneChallenge.EType.CompleteMilestoneNamedAtRank:
                        if (mission.template.primaryMilestone == activeMilestoneChallenge.MissionID && GetAgencyMilestoneRank(agency, mission.template.primaryMilestone) <= activeMilestoneChallenge.RankToAchieve)
                            return true;
                        break;
                }
            }
            return false;
        }

        public void SetMilestoneChallengeReward(Agency agency, int rValue, MilestoneChallenge mChallenge = null)
        {
            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0)
                return;
            MilestoneChallenge newChallenge = mChallenge;
            // Nothing is changed without a challenge to set the reward on.
            if (newChallenge == null || mChallenge == null)
                return;

            MilestoneChallenge currentChallenge = null;

            if (agency.activeMilestoneChallenge != null)
            {
                currentChallenge = agency.activeMilestoneChallenge;
            }

            int rFunding = UnityEngine.Random.Range(0, 4);
            int rScience = UnityEngine.Random.Range(0, 4);

            if (currentChallenge != null)
            {
                // When there is a current challenge, rValue is used only if the new reward matches
                // the current one. If rValue also matches, it moves to the next value and wraps
                // from 4 to 0, so current 3 with rValue 3 gives 0. If the rewards already differ,
                // rValue is ignored.
                if (newChallenge.Reward == currentChallenge.Reward)
                {
                    newChallenge.Reward = (MilestoneChallenge.RewardType)rValue;
                    if (newChallenge.Reward == currentChallenge.Reward)
                    {
                        newChallenge.Reward = ((rValue + 1) >= 4) ? 0 : (MilestoneChallenge.RewardType)(rValue + 1);
                    }
                }
            }
            else
            {
                // With no current challenge, rValue is cast straight to the reward type.
                newChallenge.Reward = (MilestoneChallenge.RewardType)rValue;
            }

            // A reward of 0 takes the funds amount; any other value takes science duration and
            // cost reduction. The era index is era - 1 clamped at 0, so eras 0 and 1 both read
            // index 0 and era 3 reads index 2.
            if (newChallenge != null && newChallenge.Reward == 0)
            {
                newChallenge.FundsReward = newChallenge.EraFundsReward[Mathf.Max(agency.era - 1, 0)];
            }
            else if (newChallenge != null && newChallenge.Reward != 0)
            {
                newChallenge.ScienceReward = newChallenge.EraScienceReward[Mathf.Max(agency.era - 1, 0)];
                newChallenge.ScienceCostReduction = newChallenge.EraScienceReduction[Mathf.Max(agency.era - 1, 0)];
                newChallenge.ScienceCostReduction = newChallenge.EraScienceReduction[Mathf.Max(agency.era - 1, 0)];
            }
        }

        /// <summary>
        /// True when the summed turnDelay of all phases of the milestone's mission template is
        /// strictly below TurnLimit. For example, delays of 2, 3 and 4 sum to 9, so a TurnLimit of
        /// 9 returns false.
        /// </summary>
        public bool MilestoneMissionWithinTurnLimit(Data.Milestone milestone, MilestoneChallenge milestoneChallenge)
        {
            Data.MissionTemplate template = Data.instance.missionTemplates.FirstOrDefault<Data.MissionTemplate>(m => m.primaryMilestone == milestone.id);

            if (template.phases.Sum(x => x.turnDelay) >= milestoneChallenge.TurnLimit)
                return false;

            return true;
        }

        public void GetMilestoneChallengeReward(Agency agency)
        {
            if (gamedata.milestoneChallenges == null || gamedata.milestoneChallenges.Length == 0 || agency.activeMilestoneChallenge == null)
                return;

            MilestoneChallenge activeChallenge = agency.activeMilestoneChallenge;

            // Pays out whatever SetMilestoneChallengeReward stored on the active challenge.
            switch (activeChallenge.Reward)
            {
                case MilestoneChallenge.RewardType.Funds:
                    {
                        // The funds reward also resets the research bonus to no tree with a
                        // multiplier of 1, which cancels any earlier research bonus. Duration and
                        // turnsElapsed are left as they were.
                        agency.funds += activeChallenge.FundsReward;
                        agency.milestoneChallengeResearchBonus.Type = TechTree.Type.None;
                        agency.milestoneChallengeResearchBonus.costMultiplier = 1f;
                    }
                    break;
                case MilestoneChallenge.RewardType.VehicleResearch:
                    {
                        // Each research reward replaces the current bonus: it sets the tree type,
                        // takes its duration from ScienceReward and its cost multiplier from
                        // ScienceCostReduction, and restarts the elapsed turns at zero.
                        agency.milestoneChallengeResearchBonus.Type = TechTree.Type.Vehicles;
                        agency.milestoneChallengeResearchBonus.Duration = activeChallenge.ScienceReward;
                        agency.milestoneChallengeResearchBonus.costMultiplier = activeChallenge.ScienceCostReduction;
                        agency.milestoneChallengeResearchBonus.turnsElapsed = 0;
                        break;
                    }
                case MilestoneChallenge.RewardType.BaseResearch:
                    {
                        agency.milestoneChallengeResearchBonus.Type = TechTree.Type.Base;
                        agency.milestoneChallengeResearchBonus.Duration = activeChallenge.ScienceReward;
                        agency.milestoneChallengeResearchBonus.costMultiplier = activeChallenge.ScienceCostReduction;
                        agency.milestoneChallengeResearchBonus.turnsElapsed = 0;
                        break;
                    }
                case MilestoneChallenge.RewardType.MissionResearch:
                    {
                        agency.milestoneChallengeResearchBonus.Type = TechTree.Type.Missions;
                        agency.milestoneChallengeResearchBonus.Duration = activeChallenge.ScienceReward;
                        agency.milestoneChallengeResearchBonus.costMultiplier = activeChallenge.ScienceCostReduction;
                        agency.milestoneChallengeResearchBonus.turnsElapsed = 0;
                        break;
                    }
            }
        }
    }
}
