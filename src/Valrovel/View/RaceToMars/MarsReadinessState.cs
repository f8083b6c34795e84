/*
 * Takes a snapshot of one agency's final Mars mission status, computed in the constructor. It
 * holds a chance-of-success band from the readiness thresholds, the active final mission if there
 * is one, and four progress stages. Each stage after payload depends on the one before it: the
 * vehicle stays Locked until the payload is Completed, and training and launch stays Locked until
 * the vehicle is Completed. The constructor therefore has to assign the stages in that order.
 * Helpers expose readiness percentages and research and milestone checks to the views.
 */
namespace Valrovel.View.RaceToMars
{

	// Holds all neccessary computation written by the final mars mission progress screen
	public class MarsReadinessState
	{
		public enum EMissionProgress    { Locked, Available, InProgress, Completed }
		public enum EChanceOfSuccess    { Poor, Low, Medium, High }

		private readonly Mission activeMission;

		public EChanceOfSuccess PlayerChanceOfSuccess { get; private set; }
		public EMissionProgress OverallMissionProgress { get; }
		public EMissionProgress PayloadMissionProgress { get; }
		public EMissionProgress VehicleMissionProgress { get; }
		public EMissionProgress LaunchMissionProgress { get; }

		public Agency Agency { get; } = default;
		public Simulation Simulation { get; } = default;
		/// <summary>
		/// Read from the agency on every access, unlike the band and stages cached in the
		/// constructor.
		/// </summary>
		public Data.MarsReadiness AgencyReadiness => Agency.marsReadinessCurrent;

		public Mission ActiveMission => activeMission;

		public MarsReadinessState(Agency agency, Simulation simulation)
		{
			Agency     = agency;
			Simulation = simulation;

			CacheChanceOfSuccess();

			// With no active final mission, activeMission stays null and every stage reports
			// Locked.
			Simulation.GetAgencyFinalMarsActiveMission(Agency, out activeMission);

			// Retrieve mission progress
			OverallMissionProgress = GetOverallMissionProgress(activeMission);
			PayloadMissionProgress = GetPayloadMissionProgress(activeMission);
			VehicleMissionProgress = GetVehicleMissionProgress(activeMission);
			LaunchMissionProgress  = GetTrainingAndLaunchProgress(activeMission);
		}

		// AgencyReadiness
		public int GetPercentage<T>() where T : Data.MarsReadiness.Catergory => AgencyReadiness.GetCategory<T>().GetPercentage();

		public T GetCategory<T>() where T : Data.MarsReadiness.Catergory => AgencyReadiness.GetCategory<T>();

		// Mission readiness
		public int GetMissionPercentage<T>() where T : Data.MarsReadiness.Catergory => ActiveMission?.marsReadiness?.GetCategory<T>().GetPercentage() ?? GetPercentage<T>();

		// Research
		public bool HasCompletedResearch(string id) => Simulation.HasAgencyCompletedResearch(Agency, id);

		// GameData
		public bool HasCompletedMilestone(Data.MissionTemplate mission) => mission != null && Simulation.HasAgencyCompletedMilestone(Agency, mission.id);


		// Chance of success
		private void CacheChanceOfSuccess()
		{
			// Each of the three categories is graded against its thresholds, and the band is the
			// highest level all three reach, so the weakest category decides. For example,
			// experience and expertise at ThresholdE with preparation at ThresholdD gives Medium.
			// The comparison relies on the EThreshold enum ordering.
			Data.MarsReadiness.MarsReadinessThresholds thresholds = Simulation.gamedata.rules.marsReadinessThresholds;

			Data.Threshold.EThreshold experience = thresholds.GetCurrentThresholdType<Data.MarsReadiness.Experience>(AgencyReadiness);
			Data.Threshold.EThreshold expertise  = thresholds.GetCurrentThresholdType<Data.MarsReadiness.Expertise >(AgencyReadiness);
			Data.Threshold.EThreshold preparation = thresholds.GetCurrentThresholdType<Data.MarsReadiness.Preparation>(AgencyReadiness);

			bool Compare(Data.Threshold.EThreshold threshold) => experience >= threshold && expertise >= threshold && preparation >= threshold;

			if      (Compare(Data.Threshold.EThreshold.ThresholdE)) PlayerChanceOfSuccess = EChanceOfSuccess.High;
			else if (Compare(Data.Threshold.EThreshold.ThresholdD)) PlayerChanceOfSuccess = EChanceOfSuccess.Medium;
			else if (Compare(Data.Threshold.EThreshold.ThresholdC)) PlayerChanceOfSuccess = EChanceOfSuccess.Low;
			else                                                    PlayerChanceOfSuccess = EChanceOfSuccess.Poor;
		}

		// Mission progress
		private static EMissionProgress GetOverallMissionProgress(Mission activeMission)
		{
			if (activeMission != null)
			{
				// Waiting and Active both count as in progress; any state other than those and
				// Successful reports Available.
				switch (activeMission.missionState)
				{
				case Mission.EState.Waiting:
				case Mission.EState.Active: return EMissionProgress.InProgress;
				case Mission.EState.Successful: return EMissionProgress.Completed;
				default: return EMissionProgress.Available;
				}
			}
			return EMissionProgress.Locked;
		}

		private EMissionProgress GetPayloadMissionProgress(Mission activeMission)
		{
			if (activeMission != null)
			{
				// A missing or temporary payload counts as still to be chosen.
				if (activeMission.Payload == null || activeMission.Payload.IsTemp)
					return EMissionProgress.Available;
				if (activeMission.Payload.IsUnderConstruction)
					return EMissionProgress.InProgress;
				return EMissionProgress.Completed;
			}
			return EMissionProgress.Locked;
		}

		private EMissionProgress GetVehicleMissionProgress(Mission activeMission)
		{
			if (activeMission != null)
			{
				// Reads the payload stage, so it must already be assigned when this runs.
				if (PayloadMissionProgress != EMissionProgress.Completed)
					return EMissionProgress.Locked;
				if (activeMission.vehicle == null || activeMission.vehicle.isTemp)
					return EMissionProgress.Available;
				if (activeMission.vehicle.isUnderConstruction || activeMission.vehicle.isUnderRefit)
					return EMissionProgress.InProgress;
				return EMissionProgress.Completed;
			}
			return EMissionProgress.Locked;
		}

		private EMissionProgress GetTrainingAndLaunchProgress(Mission activeMission)
		{
			if (activeMission != null)
			{
				if (VehicleMissionProgress != EMissionProgress.Completed)
					return EMissionProgress.Locked;
				// hasBegun is checked before isScheduled, so a begun mission reads Completed
				// whatever its scheduling flag says.
				if (activeMission.hasBegun)
					return EMissionProgress.Completed;
				if (!activeMission.isScheduled)
					return EMissionProgress.Available;
				return EMissionProgress.InProgress;
			}
			return EMissionProgress.Locked;
		}

	}
}
