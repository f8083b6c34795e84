/*
 * Tutorial check that tests one agency condition, picked in the inspector through check, against
 * the agency's missions or the simulation's building, research and upgrade queries.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
    [Serializable]
	public class AgencyTutorialValidation : BaseTutorialValidation
    {
		public enum EAgencyCheck
		{
			HasCompletedRequestMission,
			HasNotCompletedRequestMission,
			HasUnlockedMissionTraining,
			ContractorsAreUnlocked,
			UpgradesAreUnlocked,
		}

		[Tooltip("The check type we want to perform")]
		public EAgencyCheck check;

		public override bool IsValid(Agency agency, View.Simulation simulation, Mission mission)
		{
			// Without an agency or a simulation, every check fails.
			if (agency == null || simulation == null)
			{
				return false;
			}

			switch (check)
			{
				case EAgencyCheck.HasCompletedRequestMission:
					// Counts only request missions that are both complete and successful.
					return agency.missions.Any(m => m.IsComplete && m.IsRequestMission && m.IsSuccess);

				case EAgencyCheck.HasNotCompletedRequestMission:
					// Unlike the check above, success is ignored here: a finished but failed
					// request mission also makes this false.
					return !agency.missions.Any(m => m.IsComplete && m.IsRequestMission);

				case EAgencyCheck.HasUnlockedMissionTraining:
					// Any one of the four training unlock effects is enough.
					return simulation.GetAgencyHasBuildingEffect(agency, Data.Effect.Type.Unlock_Training_LaunchReliability) ||
						simulation.GetAgencyHasBuildingEffect(agency, Data.Effect.Type.Unlock_Training_PayloadReliability) ||
						simulation.GetAgencyHasBuildingEffect(agency, Data.Effect.Type.Unlock_Training_Science) ||
						simulation.GetAgencyHasBuildingEffect(agency, Data.Effect.Type.Unlock_Training_Support);

				case EAgencyCheck.ContractorsAreUnlocked:
					return simulation.GetAgencyResearchCompleted(agency, "Mechanic_Contractors");

				case EAgencyCheck.UpgradesAreUnlocked:
					return simulation.GetAgencyVehicleUpgrades(agency).Any();
			}

			// Reached only for enum values that have no case.
			return false;
		}
	}
}
