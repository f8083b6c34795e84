namespace Valrovel.View.Cinematics
{
    using static Valrovel.Data;
    using UnityEngine;

    /// <summary>
    /// Data passed to each cinematic effect upon execution.
    /// </summary>
    public class CinematicData
    {
        /// <summary>
        /// Agency of this cinematic event.
        /// </summary>
        public Agency agency;

        /// <summary>
        /// Mission of this cinematic event.
        /// </summary>
        public Mission mission;

        /// <summary>
        /// Phase index of the mission that is being represented in the cinematic. This is not the same as the current phase index of the mission. For instance, given a cinematic of an AssemblyInSpace event, this could be 2.
        /// </summary>
        public int phaseIndex;

        /// <summary>
        /// Task index of the phase that is being represented in the cinematic. This is not the same as the current task index of the phase.
        /// </summary>
        public int taskIndex;

        /// <summary>
        /// Current planetary body of the cinematic system. E.g. Earth, The Moon, The Sun...etc.
        /// </summary>
        public PlanetaryBody currentPlanetaryBody;

        /// <summary>
        /// Next planetary body of the cinematic system. E.g. Earth, The Moon, The Sun...etc. Or null.
        /// </summary>
        public PlanetaryBody nextPlanetaryBody;

        /// <summary>
        /// Payload being used in the mission. May be null if the vehicle is the payload itself.
        /// </summary>
        public Data.Payload payload;

        /// <summary>
        /// Vehicle carrying the agency's payload.
        /// </summary>
        public Vehicle vehicle;

        /// <summary>
        /// The equipped model name of the payload being used in the mission. E.g. Sputnik, Edna, Lunik 2...etc.
        /// </summary>
        public string modelName;

        /// <summary>
        /// The equipped cinematic asset id of the payload being used in the mission.
        /// </summary>
        public string cinematicAssetId;

        /// <summary>
        /// Launch requirement validator where the enum is the same as the last null-checked property. E.g. package exists but package id is empty, package id will be the enum.
        /// </summary>
        public LaunchRequirementValidator.EType launchRequirement;

        /// <summary>
        /// Launch state validator where the enum is the same as the last null-checked property. E.g. mission exists but p mission not launched on an orbital vehicle, mission launched will be the enum.
        /// </summary>
        public LaunchStateValidator.EType launchState;

        /// <summary>
        /// Mission state validator where the enum is the same as the last null-checked property. E.g. mission exists but the mission orbit is not around earth, mission orbit will be the enum.
        /// </summary>
        public MissionStateValidator.EType missionState;

        /// <summary>
        /// Creates empty cinematic data.
        /// </summary>
        public CinematicData()
        {
        }

        /// <summary>
        /// Copy of self.
        /// </summary>
        /// <returns>Duplicated instance.</returns>
        public CinematicData Copy()
        {
            // A shallow copy: the reference fields still point to the same mission, agency,
            // payload, vehicle and bodies.
            return new CinematicData
            {
                agency = agency,
                mission = mission,
                phaseIndex = phaseIndex,
                taskIndex = taskIndex,
                currentPlanetaryBody = currentPlanetaryBody,
                nextPlanetaryBody = nextPlanetaryBody,
                payload = payload,
                vehicle = vehicle,
                modelName = modelName,
                cinematicAssetId = cinematicAssetId,
                launchRequirement = launchRequirement,
                launchState = launchState,
                missionState = missionState,
            };
        }

        /// <summary>
        /// A null phaseIndex or taskIndex falls back to the mission's current index. mission must
        /// not be null. launchRequirement is left at its default.
        /// </summary>
        public CinematicData(CinematicSetup.ECategory category, Mission mission, int? phaseIndex, int? taskIndex, MissionStateValidator.EType missionState = MissionStateValidator.EType.None, LaunchStateValidator.EType launchState = LaunchStateValidator.EType.None)
        {
            this.mission = mission;
            this.phaseIndex = phaseIndex != null ? phaseIndex.Value : mission.currentPhaseIndex;
            this.taskIndex = taskIndex != null ? taskIndex.Value : mission.currentTaskIndex;
            agency = mission.agency;
            payload = mission.Payload;
            vehicle = mission.vehicle;

            // All of these can be null
            var phase = this.phaseIndex >= 0 && this.phaseIndex < mission.template.phases?.Length ? mission.template.phases[this.phaseIndex] : null;
            var nextPhase = this.phaseIndex + 1 < mission.template.phases?.Length ? mission.template.phases[this.phaseIndex + 1] : null;
            // taskIndex is not range-checked against the phase's tasks.
            var task = phase?.tasks[this.taskIndex];

            // cache the model name
            if (payload != null)
            {
                // A task override for the model name takes precedence; otherwise the payload's own
                // model name is used. With no payload, both the model name and the asset id stay
                // null.
                if (task != null && task.TryGetPayloadModelNameOverride(mission.Payload.modelName, out var modelNameOut))
                {
                    this.modelName = modelNameOut;
                }
                else
                {
                    this.modelName = mission.Payload.modelName;
                }

                this.cinematicAssetId = mission.Payload.GetCinematicAssetOverrideId(category);
            }

            currentPlanetaryBody = mission.GetCinematicPlanetaryBody(this.phaseIndex, this.taskIndex);
            // The next body comes from the next task in the same phase, or else from the first
            // task of the next phase. It stays null when neither exists.
            if (phase != null && this.taskIndex + 1 < phase.tasks.Length)
            {
                nextPlanetaryBody = mission.GetCinematicPlanetaryBody(this.phaseIndex, this.taskIndex + 1);
            }
            else if (nextPhase != null)
            {
                nextPlanetaryBody = mission.GetCinematicPlanetaryBody(this.phaseIndex + 1, 0);
            }

            this.missionState = missionState;
            this.launchState = launchState;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"Agency: {agency}{System.Environment.NewLine}Mission: {mission}{System.Environment.NewLine}Current planet: {currentPlanetaryBody}{System.Environment.NewLine}Next planet: {nextPlanetaryBody}{System.Environment.NewLine}Payload: {payload}{System.Environment.NewLine}Vehicle (is shuttle): {vehicle != null && vehicle.isShuttle}{System.Environment.NewLine}Cinematic Asset: {cinematicAssetId}{System.Environment.NewLine}Launch Requirement: {launchRequirement}{System.Environment.NewLine}Launch State: {launchState}{System.Environment.NewLine}Mission State: {missionState}{System.Environment.NewLine}";
        }
    }
}
