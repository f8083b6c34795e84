/*
 * Evaluates one configured mission condition for a tutorial step against the agency's missions,
 * the simulation's research records and game data. Most checks pick the mission to inspect through
 * GetActiveMission, which prefers the agency's last mission whose template id matches the
 * configured id and otherwise falls back to the mission passed in. Id-based checks use
 * GetActiveId, which prefers the configured id over the passed mission's template id. A missing
 * mission, template or vehicle makes every check that looks it up return false.
 */
using System;
using System.Linq;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles validation related to Missions
	/// </summary>
	[System.Serializable]
	public class MissionTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// All the different types of mission checks we want to perform
		/// </summary>
		public enum EMissionCheck
		{
			InProgress,
			NotInProgress,
			PayloadNotSelected,
			PayloadSelectedButNotConfirmed,
			PayloadConstructing,
			PayloadConstructed,
			VehicleNotSelected,
			VehicleSelectedButNotConfirmed,
			VehicleConstructing,
			VehicleConstructed,
			MissionScheduled,
			MissionFailed,
			MissionSuccessful,
			IsMilestone,
			IsJoint,
			LaunchDateSetButNotConfirmed,
			AllMissionsNoTrainingSet,
			MissionIsCrewed,
			SelectedMissionIsId,
			SelectedMissionIsNotId,
			IsNotUnlocked,
			LaunchDateNotSet,
			IdNeverCompleted,
			MissionPayloadResearchComplete,
			MissionPayloadResearchIncomplete,
			MissionTrainingIsAvailable,
			MissionTrainingIsUnavailable,
			LaunchDateSet,
			IsRequest,
			MissionVehicleResearchComplete,
			MissionVehicleResearchIncomplete,
			MissionHasUpgradeReward,
		}

		/// <summary>
		/// The check type we want to perform
		/// </summary>
		[Tooltip( "The check type we want to perform" )]
		public EMissionCheck check;

		/// <summary>
		/// The id to act as an override for the per screen mission setting if we want to
		/// </summary>
		[Tooltip( "The id to act as an override for the per screen mission setting if we want to" )]
		public string id = string.Empty;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( agency == null || simulation == null ) return false;

			var checkType = check;

			switch( checkType ) {
				case EMissionCheck.InProgress: {
						// Compares ids exactly here, while GetActiveMission ignores case; with no
						// configured id and no mission, activeId is empty.
						var activeId = GetActiveId( id, mission );
						return agency.missions.Any( ( m ) => m.template.id == activeId && !m.IsComplete );
					}
				case EMissionCheck.NotInProgress: {
						var activeId = GetActiveId( id, mission );
						// Passes when every mission with the id is complete, so an agency with no
						// such mission, or no missions at all, passes.
						return agency.missions.All( ( m ) => m.template.id != activeId || m.IsComplete );
					}
				case EMissionCheck.PayloadNotSelected: {
						var activeMission = GetActiveMission( agency, id, mission );
						// Sounding rocket missions are excluded, so one without a payload still
						// gives false.
						return activeMission != null && (!activeMission.template.IsSoundingRocking) && activeMission.Payload == null;
					}
				case EMissionCheck.PayloadSelectedButNotConfirmed: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission?.Payload != null && activeMission.Payload.IsTemp;
					}
				case EMissionCheck.PayloadConstructing: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission?.Payload != null && activeMission.Payload.IsUnderConstruction;
					}
				case EMissionCheck.PayloadConstructed: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission?.Payload != null && activeMission.Payload.IsReady;
					}
				case EMissionCheck.VehicleNotSelected: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission != null && activeMission.vehicle == null;
					}
				case EMissionCheck.VehicleSelectedButNotConfirmed: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission?.vehicle != null && activeMission.vehicle.isTemp;
					}
				case EMissionCheck.VehicleConstructing: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission?.vehicle != null && activeMission.vehicle.isUnderConstruction;
					}
				case EMissionCheck.VehicleConstructed: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission?.vehicle != null && activeMission.vehicle.isReady;
					}
				case EMissionCheck.MissionScheduled: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission != null && activeMission.isScheduled;
					}
				case EMissionCheck.MissionFailed: {
						var activeMission = GetActiveMission( agency, id, mission );
						// Failure needs the mission to be complete, while MissionSuccessful below
						// checks only IsSuccess.
						return activeMission != null && activeMission.IsComplete && !activeMission.IsSuccess;
					}
				case EMissionCheck.MissionSuccessful: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission != null && activeMission.IsSuccess;
					}
				case EMissionCheck.IsMilestone: {
						var activeMission = GetActiveMission( agency, id, mission );
						// IsMilestone is the negation of IsRequestMission, so IsMilestone and
						// IsRequest are exclusive for a found mission and both false when none is
						// found.
						return activeMission != null && !activeMission.IsRequestMission;
					}
				case EMissionCheck.IsRequest: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission != null && activeMission.IsRequestMission;
					}
				case EMissionCheck.IsJoint: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission != null && activeMission.IsJointMission;
					}
				case EMissionCheck.LaunchDateSet: {
						var activeMission = GetActiveMission( agency, id, mission );
						// The three launch date checks split on launchTurn and isScheduled:
						// launchTurn 5 and unscheduled makes only LaunchDateSetButNotConfirmed
						// true, launchTurn -1 and unscheduled makes only LaunchDateNotSet true.
						return (activeMission != null && activeMission.launchTurn > 0 && activeMission.isScheduled);
					}
				case EMissionCheck.LaunchDateSetButNotConfirmed: {
						var activeMission = GetActiveMission( agency, id, mission );
						return (activeMission != null && activeMission.launchTurn > 0 && !activeMission.isScheduled);
					}
				case EMissionCheck.LaunchDateNotSet: {
						var activeMission = GetActiveMission( agency, id, mission );
						return (activeMission != null && activeMission.launchTurn < 0 && !activeMission.isScheduled);
					}
				case EMissionCheck.AllMissionsNoTrainingSet: {
						// Ignores both the id and the passed mission; an empty mission list
						// passes.
						return agency.missions.All( m => m.missionTraining.type == MissionTraining.EType.None );
					}
				case EMissionCheck.MissionIsCrewed: {
						var activeMission = GetActiveMission( agency, id, mission );
						// A mission counts as crewed when its template needs at least one crew
						// member.
						return activeMission != null && activeMission.template.minCrew > 0;
					}
				case EMissionCheck.SelectedMissionIsId: {
						// Reads only the passed mission, not the id override; a null mission fails
						// both this check and SelectedMissionIsNotId, so the two are not
						// complements.
						return mission != null && string.Equals( mission.template.id, id, StringComparison.OrdinalIgnoreCase );
					}
				case EMissionCheck.SelectedMissionIsNotId: {
						return mission != null && !string.Equals( mission.template.id, id, StringComparison.OrdinalIgnoreCase );
					}
				case EMissionCheck.IdNeverCompleted: {
						// Uses the configured id as is, with an exact comparison and no fallback
						// to the passed mission.
						return !agency.missions.Any( m => m.template.id == id && m.IsComplete );
					}
				case EMissionCheck.IsNotUnlocked: {
						var activeId = GetActiveId( id, mission );
						if( string.IsNullOrEmpty( activeId ) ) return false;
						// The mission id itself is queried as a research id here.
						var hasCompsRes = simulation.HasAgencyCompletedResearch( agency, activeId );
						// The template lookup ignores case; an unknown id gives false.
						var template = System.Array.Find( simulation.gamedata.missionTemplates, ( t ) => string.Equals( t.id, activeId, StringComparison.OrdinalIgnoreCase ) );
						if( template == null ) return false;
						// The default payload depends on the agency's current mars readiness, so
						// the result can change as that value moves.
						var payload = template.GetDefaultPayload( agency, agency.marsReadinessCurrent );
						var payloadResearchComplete = simulation.HasAgencyCompletedResearch( agency, payload.ResearchId );
						// Passes when either the mission research or its default payload research
						// is still incomplete.
						return !hasCompsRes || !payloadResearchComplete;
					}
				case EMissionCheck.MissionPayloadResearchComplete: {
						var activeId = GetActiveId( id, mission );
						if( string.IsNullOrEmpty( activeId ) ) return false;
						var template = System.Array.Find( simulation.gamedata.missionTemplates, ( t ) => string.Equals( t.id, activeId, StringComparison.OrdinalIgnoreCase ) );
						if( template == null ) return false;
						var payload = template.GetDefaultPayload( agency, agency.marsReadinessCurrent );
						return simulation.HasAgencyCompletedResearch( agency, payload.ResearchId );
					}
				case EMissionCheck.MissionPayloadResearchIncomplete: {
						var activeId = GetActiveId( id, mission );
						if( string.IsNullOrEmpty( activeId ) ) return false;
						var template = System.Array.Find( simulation.gamedata.missionTemplates, ( t ) => string.Equals( t.id, activeId, StringComparison.OrdinalIgnoreCase ) );
						if( template == null ) return false;
						var payload = template.GetDefaultPayload( agency, agency.marsReadinessCurrent );
						return !simulation.HasAgencyCompletedResearch( agency, payload.ResearchId );
					}
				case EMissionCheck.MissionVehicleResearchComplete: {
						var activeMission = GetActiveMission( agency, id, mission );
						if( activeMission?.vehicle == null ) return false;
						var activeVehicle = activeMission.vehicle;
						// Starts true and ANDs in the research of each present part: booster
						// researched but upper not gives false, and a singular vehicle with no
						// booster gives true.
						var isCompleted = true;
						if( activeVehicle.booster != null ) {
							isCompleted &= simulation.HasAgencyCompletedResearch( agency, activeVehicle.booster.id );
						}
						// A singular vehicle is judged by its booster alone; the upper and
						// supplementary parts are skipped.
						if( !activeVehicle.singular ) {
							if( activeVehicle.upper != null ) {
								isCompleted &= simulation.HasAgencyCompletedResearch( agency, activeVehicle.upper.id );
							}
							if( activeVehicle.supplementary != null ) {
								isCompleted &= simulation.HasAgencyCompletedResearch( agency, activeVehicle.supplementary.id );
							}
						}
						return isCompleted;
					}
				case EMissionCheck.MissionVehicleResearchIncomplete: {
						var activeMission = GetActiveMission( agency, id, mission );
						if( activeMission?.vehicle == null ) return false;
						var activeVehicle = activeMission.vehicle;
						// Mirrors the complete check, starting false and ORing in each
						// unresearched part, so for a found vehicle the two checks always give
						// opposite results.
						var someAreNotCompleted = false;
						if( activeVehicle.booster != null ) {
							someAreNotCompleted |= !simulation.HasAgencyCompletedResearch( agency, activeVehicle.booster.id );
						}
						if( !activeVehicle.singular ) {
							if( activeVehicle.upper != null ) {
								someAreNotCompleted |= !simulation.HasAgencyCompletedResearch( agency, activeVehicle.upper.id );
							}
							if( activeVehicle.supplementary != null ) {
								someAreNotCompleted |= !simulation.HasAgencyCompletedResearch( agency, activeVehicle.supplementary.id );
							}
						}
						return someAreNotCompleted;
					}
				case EMissionCheck.MissionTrainingIsAvailable: {
						var activeMission = GetActiveMission( agency, id, mission );
						return activeMission != null && simulation.IsMissionTrainingAvailable( activeMission );
					}
				case EMissionCheck.MissionTrainingIsUnavailable: {
						var activeMission = GetActiveMission( agency, id, mission );
						// Returns false rather than true when no mission is found, so a missing
						// mission fails both training checks.
						if( activeMission == null ) return false;
						return !simulation.IsMissionTrainingAvailable( activeMission );
					}
				case EMissionCheck.MissionHasUpgradeReward: {
						var activeMission = GetActiveMission( agency, id, mission );
						// Reads the mission's template instance rather than its template.
						return activeMission != null && activeMission.templateInstance.HasVehicleUpgradeReward;
					}
				default: return false;
			}
		}
		
		/// <summary>
		/// The configured id wins; otherwise the passed mission's template id; with neither, an
		/// empty string.
		/// </summary>
		private string GetActiveId( string id, Mission mission ) {
			if( !string.IsNullOrEmpty( id ) ) return id;
			if( mission == null ) return string.Empty;
			return mission.template.id;
		}

		/// <summary>
		/// With no configured id, returns the passed mission, which may be null.
		/// </summary>
		private Mission GetActiveMission( Agency agency, string id, Mission mission ) {
			if( string.IsNullOrEmpty( id ) ) return mission;
			// When several missions match, the later one in the agency's list is chosen; with no
			// match, the passed mission is returned even though its id differs.
			return agency.missions.LastOrDefault( ( m ) => string.Equals( m.template.id, id, StringComparison.OrdinalIgnoreCase ) ) ?? mission;
		}
	}
}
