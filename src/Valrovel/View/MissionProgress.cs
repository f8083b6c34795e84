/*
 * Ranks every agency in a race on one mission template. Each agency's matching mission becomes an
 * AgencyProgress with a state and with start, end and progress in turns. The list is sorted,
 * ranked with shared places, and its timeline values are scaled to 0..1 across all scheduled
 * agencies. GetAgencyRank reads one agency's place from this ranking, and GetRoll supplies a
 * tie-break. Without Controller.Instance or a simulation the ranking is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public static class MissionProgress
	{
		/// <summary>
		/// Returns -1 when the agency is not in the ranking, including when no controller or
		/// simulation exists.
		/// </summary>
		public static int GetAgencyRank(Agency agency, Mission playerMission)
		{
			var ranking = GetMissionProgress(playerMission);
			int rank = -1;

			foreach (var result in ranking)
			{
				if (ReferenceEquals(agency, result.agency))
				{
					rank = result.rank;
					break;
				}
			}

			return rank;
		}

		/// <summary>
		/// Agencies without the milestone get 0. Others get the distance between their list index
		/// and the turn modulo the agency count, e.g. 4 agencies, index 1, turn 10 gives |1 - 2| =
		/// 1.
		/// </summary>
		public static int GetRoll(Agency a, Simulation sim, int turn, string milestoneId)
		{
			if (!a.HasCompletedMilestone(milestoneId))
				return 0;

			return Mathf.Abs(sim.universe.agencies.IndexOf(a) - (turn % sim.universe.agencies.Count));
		}

		public static IEnumerable<AgencyProgress> GetMissionProgress(Mission playerMission)
		{
			if (!Controller.Instance)
				yield break;

			var simulation = Controller.Instance.simulation;
			if (simulation == null)
				yield break;

			int currentTurn = simulation.universe.turn;
			int missionDuration = simulation.GetMissionDuration(playerMission.template) - 1;
			// These collect the earliest start and latest end among scheduled agencies, for the
			// rescaling at the end.
			float min = float.MaxValue;
			float max = float.MinValue;

			List<AgencyProgress> agencyProgresses = new List<AgencyProgress>();

			foreach (var agency in simulation.universe.agencies)
			{
				var mission = GetAgencyMission(playerMission, agency);
				bool isResearched = simulation.AgencyMeetMissionResearchRequirements(agency, playerMission.template);
				var p = GetProgress(agency, mission, isResearched, missionDuration, currentTurn);

				if (p.isScheduled && p.start < min)
					min = p.start;
				if (p.isScheduled && p.end > max)
					max = p.end;

				agencyProgresses.Add(p);
			}

			// Earliest end comes first, and unscheduled agencies keep end at float.MaxValue, so
			// they sink to the bottom. Ties go to the higher state, then non-AI before AI, then
			// the lower roll, then agency type.
			agencyProgresses = agencyProgresses
				.OrderBy(x => x.end)
				.ThenByDescending(x => x.state)
				.ThenBy(x => x.agency.isAI)
				.ThenBy(x => GetRoll(x.agency, simulation, x.endTurn, playerMission.template.id))
				.ThenBy(x => x.agency.type)
				.ToList();

			for (int i = 0, len = agencyProgresses.Count; i < len; i++)
			{
				var p = agencyProgresses[i];
				int rank = i + 1;
				// An agency shares the rank of earlier neighbours that are not Complete and end on
				// the same or a later turn. E.g. in-progress ends of 5, 7 and 7 give ranks 1, 2
				// and 2.
				for (int j = i - 1; j >= 0; j--)
				{
					var o = agencyProgresses[j];
					if (o.state != EAgencyProgress.Complete && o.endTurn >= p.endTurn)
						rank--;
					else
						break;
				}
				p.rank = rank;

				// Start and end are rescaled so min maps to 0 and max to 1, e.g. min 2, max 12,
				// end 7 gives 0.5. Progress is scaled against this agency's own end, and a 0/0
				// result becomes 1.
				if (p.isScheduled)
				{
					int scheduledEnd = (int)p.end;
					p.start = (p.start - min) / (max - min);
					p.end = (p.end - min) / (max - min);
					p.progress = (p.progress - min) / (scheduledEnd - min);
					if (float.IsNaN(p.progress))
						p.progress = 1f;
				}

				// Results are yielded one at a time, so a caller that stops early, as
				// GetAgencyRank does, skips rescaling the rest.
				yield return p;
			}
		}

		/// <summary>
		/// Starts as Researched or NotResearched, with end, endTurn, rank and monthsRemaining at
		/// their maximum values. A mission then raises it to Complete, LaunchedInProgress or a
		/// scheduled state, or to PlanningNotScheduled for a human agency's own unscheduled plan.
		/// </summary>
		static AgencyProgress GetProgress(Agency agency, Mission mission, bool isResearched, int missionDuration, int currentTurn)
		{
			var progress = new AgencyProgress
			{
				state = isResearched ? EAgencyProgress.Researched : EAgencyProgress.NotResearched,
				agency = agency,
				mission = mission,
				isScheduled = false,
				start = 0f,
				progress = 0f,
				end = float.MaxValue,
				monthsRemaining = int.MaxValue,
				rank = int.MaxValue,
				endTurn = int.MaxValue,
			};

			if (mission != null)
			{
				if (mission.IsSuccess)
				{
					progress.state = EAgencyProgress.Complete;
					progress.isScheduled = true;
					progress.start = mission.initialScheduleTurn;
					progress.end = mission.launchTurn + missionDuration;
					progress.endTurn = mission.launchTurn + missionDuration;
					progress.monthsRemaining = 0;
					progress.progress = progress.end;
				}
				else if (mission.launchResult != null && mission.launchResult.state == Mission.LaunchResult.State.Success && !mission.IsComplete)
				{
					progress.state = EAgencyProgress.LaunchedInProgress;
					progress.isScheduled = true;
					progress.start = mission.initialScheduleTurn;
					progress.end = mission.launchTurn + missionDuration;
					progress.endTurn = mission.launchTurn + missionDuration;
					// Once launched, months count to the mission end; while only scheduled, they
					// count to the launch turn.
					progress.monthsRemaining = Mathf.Max(mission.launchTurn + missionDuration - currentTurn, 0);
					progress.progress = Mathf.Min(currentTurn, progress.end);
				}
				else if (mission.isScheduled)
				{
					progress.state = mission.template.PhaseCount > 1 ? EAgencyProgress.ScheduledMultiPhase : EAgencyProgress.ScheduledSinglePhase;
					progress.isScheduled = true;
					progress.start = mission.initialScheduleTurn;
					progress.end = mission.launchTurn + missionDuration;
					progress.endTurn = mission.launchTurn + missionDuration;
					progress.monthsRemaining = Mathf.Max(mission.launchTurn - currentTurn, 0);
					progress.progress = Mathf.Min(currentTurn, progress.end);
				}
				else if (!agency.isAI && agency.missions.Any(m => m.guid == mission.guid))
				{
					progress.state = EAgencyProgress.PlanningNotScheduled;
				}
			}

			return progress;
		}

		/// <summary>
		/// The player's own agency uses the given mission. Other agencies use their latest mission
		/// of the same template that is not a request mission and has either succeeded or is still
		/// open.
		/// </summary>
		static Mission GetAgencyMission(Mission playerMission, Agency agency)
		{
			Mission mission;
			if (ReferenceEquals(playerMission.agency, agency))
			{
				mission = playerMission;
			}
			else
			{
				mission = agency.missions.FindLast(m => m.template.id == playerMission.template.id && !m.IsRequestMission && (m.IsSuccess || !m.IsComplete));
			}
			return mission;
		}
	}
}
