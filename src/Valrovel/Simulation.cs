/*
 * Declares, inside the partial Simulation class, an enumeration of cheat commands and three
 * callback signatures for agency events: a building completing, a research completing, and a
 * vehicle part gaining a level.
 */
namespace Valrovel
{
    namespace View
    {
        public partial class Simulation
        {
            /// <summary>
            /// Members have no explicit values, so each takes its integer from its position,
            /// counting up from zero; inserting or reordering entries shifts every later integer
            /// wherever these values are kept as numbers.
            /// </summary>
            public enum Cheat
            {
                /// <summary>
                /// None is zero, so it is the default value of any Cheat field or variable never
                /// assigned.
                /// </summary>
                None,
                CompleteAllResearch,
                IncreaseFunds,
                IncreaseFundsIncome,
                IncreaseScienceIncome,
                IncreaseSupport,
                CompleteAllMilestones,
                FillHiringPools,
                ScheduleCheatMission,
                SetAllPlayerDiplomaciesToAllied,
                FinishCurrentBuildings,
                CreateEarthSpaceStationCheat,
                CreateMarsBaseCheat,
                DestroyCheatInstallation,
                IncreasePartLevel,
                NeverFailLaunches,
                HideHUD,
                /// <summary>
                /// The four era entries are consecutive, taking integers 17 through 20.
                /// </summary>
                StartEra0,
                StartEra1,
                StartEra2,
                StartEra3,
                UnlockCamera,
                ShowFPS,
                SucceedCurrentMissions,
                FailCurrentMissions,
                ExperienceThresholdMoveUp,
                ExperienceThresholdMoveDown,
                ExpertiseThresholdMoveUp,
                ExpertiseThresholdMoveDown,
                PreparationThresholdMoveUp,
                PreparationThresholdMoveDown,
                CompleteMarsRequiredMissions,
                ScheduleMarsMission,
                IncreaseRequestGeneration,
                IncreaseJointGeneration,
                IncreaseDiplomaticRelations,
                DecreaseDiplomaticRelations,
                IncreasePayloadReliability,
                DecreasePayloadReliability,
                ForceShowInstallationModel,
                UnlockVehicleUpgrades,
                ModularSpaceStation1,
                ModularSpaceStation2,
                ModularSpaceStation3,
                ModularSpaceStationFinalMission,
                AlwaysSucceedLaunches,
                AlwaysFailLaunches,
                GameSummary,
                AIGameSummary,
                AlwaysClearLaunches,
                AlwaysDawnLaunches,
                AlwaysDayLaunches,
                AlwaysNightLaunches,
                SucceedCurrentMissionsBonus
            }

            /// <summary>
            /// Handlers receive both the agency and the building, so one handler can serve every
            /// agency.
            /// </summary>
            public delegate void OnBuildingComplete(Agency agency, Data.Building building);

            public delegate void OnResearchComplete(Agency agency, Data.Research research);

            /// <summary>
            /// The level arrives as a separate int alongside the part, so a handler reads it from
            /// the argument.
            /// </summary>
            public delegate void OnVehiclePartLevelIncrease(Agency agency, Data.VehiclePart vehiclePart, int level);
        }
    }
}
