/*
 * Resolves a mission without playing it. The constructor draws one random roll, asks the
 * simulation for a percentage chance and the modifiers behind it, and turns both into Failure,
 * Success or OutstandingSuccess. UpdateMissionData then writes that result into the mission's task
 * index and bonus fields. Send reports the same result to the client as either a whole-mission
 * finish or a single phase finish. Roll and Result are fixed at construction, so later calls
 * always reflect the same outcome.
 */
using System;
using System.Collections.Generic;
using Valrovel.Common.Utilities;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using static Valrovel.View.NetMessages;
using UnityEngine;

namespace Valrovel.Autoresolve
{
    public class AutoresolveMission
    {
        /// <summary>
        /// Filled through the out argument of GetAgencyAutoResolveChance in the constructor and
        /// exposed read-only through Modifiers.
        /// </summary>
        private readonly List<ValueModifier> modifiers;

        public enum EResult
        {
            Failure,
            Success,
            OutstandingSuccess
        }

        public EResult Result { get; private set; }

        public float Roll { get; private set; }

        public int Chance { get; private set; }

        public int FailureChance { get; private set; }

        public int OutstandingChance { get; private set; }

        public int SuccessChance { get; private set; }

        /// <summary>
        /// The combined Success and OutstandingSuccess band; for example, a FailureChance of 5
        /// gives 95.
        /// </summary>
        public int TotalSuccessChance => 100 - FailureChance;

        public List<ValueModifier> Modifiers => modifiers;

        public Mission Mission { get; }

        public AutoresolveMission(Agency agency, Simulation sim, Mission mission, Mission.LaunchResult.LaunchEvent launchEvent)
        {
            Mission = mission;
            // Must be set before CalculateSuccess runs, because that method reads the Roll
            // property rather than taking the roll as an argument.
            Roll = UnityEngine.Random.Range(0f, 1f);
            Chance = sim.GetAgencyAutoResolveChance(agency, mission, launchEvent, out modifiers);
            // A mission without mars readiness counts as 0%, which on a final Mars mission makes
            // FailureChance 100.
            var marsReadiness = mission.marsReadiness?.GetPercentage() ?? 0;
            Result = CalculateSuccess(Chance, mission.template.IsFinalMarsMission, marsReadiness);
        }

        public void UpdateMissionData()
        {
            var taskCount = Mission.currentPhase.tasks.Length;

            switch (Result)
            {
                case EResult.Failure:
                    Mission.bonusObjectiveMet = false;
                    // The integer overload of Random.Range excludes its upper bound, so a failure
                    // stops on some task from 0 to taskCount - 1; both success cases jump to the
                    // last task instead.
                    Mission.currentTaskIndex = UnityEngine.Random.Range(0, taskCount);
                    break;

                case EResult.Success:
                    Mission.bonusObjectiveMet = false;
                    Mission.currentTaskIndex = taskCount - 1;
                    break;

                case EResult.OutstandingSuccess:
                    Mission.bonusObjectiveMet = true;
                    Mission.missedBonuses = 0;
                    Mission.currentTaskIndex = taskCount - 1;
                    break;

                default:
                    return;
            }
        }

        public void Send(Client client, Mission mission)
        {
            // A failure ends the whole mission at any phase; otherwise only the last phase (index
            // PhaseCount - 1) sends MissionFinish.
            if (mission.currentPhaseIndex == mission.template.PhaseCount - 1 || Result == EResult.Failure)
            {
                //final phase
                client.Send(new MissionFinish
                {
                    agency = client.agency,
                    missionGuid = mission.guid,
                    isFatal = Result == EResult.Failure,
                    missionPenalty = mission.template.missionPenalty,
                    marsReadinessExperience = mission.template.marsReadinessExperience,
                    isMarsPreparationMission = client.simulation.HasAgencyUnlockedMarsPreparation(client.agency) && mission.template.isMarsPreparationMission,
                    success = Result != EResult.Failure,
                    bonusObjectiveMet = Result == EResult.OutstandingSuccess
                }, true);
            }
            else
            {
                // An intermediate phase was cleared, so only that phase is reported and the
                // mission stays open.
                client.Send(new MissionPhaseFinish
                {
                    agency = client.agency,
                    missionGuid = mission.guid,
                    missionTemplateID = Mission.template.id,
                    phaseIndex = mission.currentPhaseIndex,
                    totalPhases = mission.template.PhaseCount,
                    missionMarsReadiness = mission.marsReadiness,
                    bonusObjectiveMet = Result == EResult.OutstandingSuccess
                }, true);
            }
        }

        /// <summary>
        /// Example: chance 80 on a normal mission gives FailureChance round(20/4) = 5 and
        /// OutstandingChance round(80/3) = 27. A roll of 50 (Roll 0.5) gives Success, and a roll of
        /// 80 gives OutstandingSuccess because 80 is not below 73. On a final Mars mission with 70%
        /// readiness, FailureChance is 30 and OutstandingChance is 0.
        /// </summary>
        EResult CalculateSuccess(int chance, bool isMarsFinalMission, int marsReadinessCurrent)
        {
            var roll = MathUtility.RoundToInt(Roll * 100);

            // The clamp keeps FailureChance at least 1, so even a 100% chance still fails on a
            // roll of 0 or 1.
            FailureChance = Mathf.Clamp(isMarsFinalMission
                ? 100 - marsReadinessCurrent
                : MathUtility.RoundToInt((100 - chance) / 4f), 1, 100);

            OutstandingChance = isMarsFinalMission ? 0 : MathUtility.RoundToInt(chance / 3f);
            SuccessChance = 100 - FailureChance - OutstandingChance;

            // The comparison uses <=, so a roll exactly equal to FailureChance counts as a
            // failure.
            if (roll <= FailureChance)
                return EResult.Failure;

            if (roll < 100 - OutstandingChance)
                return EResult.Success;
            else
                return EResult.OutstandingSuccess;
        }
    }
}
