/*
 * Confirm button that sends the schedule request for the mission being planned and, if the send
 * succeeds, shows the launch approval popup. The button shows only while the agency's stored copy
 * of the mission isn't scheduled.
 */
using System.Linq;
using Valrovel.View;
using Valrovel.Model;
using DG.Tweening;
using UnityEngine;

namespace Valrovel.View {
	public class MissionPlanTrainingAndLaunchConfirmButton : MissionPlanTrainingAndLaunchButton {
		/// <summary>
		/// Active needs a launch turn after the current turn, training chosen or unavailable, and
		/// either no minimum crew or enough astronauts; with minCrew 2 and one astronaut it stays
		/// Disabled even when date and training are set.
		/// </summary>
		public override MissionPlanTrainingAndLaunchButton.EState GetState(Mission mission) {
			Simulation simulation = Controller.Instance.simulation;
			if (mission.launchTurn > simulation.universe.turn && ((mission.missionTraining.type != Data.MissionTraining.EType.None) || (simulation != null && !simulation.IsMissionTrainingAvailable(mission)))
				&& ((mission.template.minCrew <= 0) || (mission.AstronautCount >= mission.template.minCrew))) {
				return MissionPlanTrainingAndLaunchButton.EState.Active;
			}
			return MissionPlanTrainingAndLaunchButton.EState.Disabled;
		}

		public override void OnClick(Mission mission) {
			Agency agency = mission.agency;
			// The popup appears only when Send returns true.
			if (Controller.Instance.clientViewer.client.Send(new NetMessages.MissionScheduleOrReschedule {
				agency = agency,
				missionGuid = mission.guid,
				astronauts = mission.astronauts.Select((CrewMember a) => { return a.guid; }).ToArray<string>(),
				missionTraining = mission.missionTraining,
				launchTurn = mission.launchTurn,
				launchRecommendation = mission.launchRecommendation
			}, true)) {
				string missionName = ScriptableObjectSingleton<Localisation>.instance.Localise(mission.LocalisationTag(), null);
				Sprite missionIcon = null;
				int currentTurn = astroController.simulation.universe.turn;
				// Launch turn 30 at turn 24 gives 6 turns remaining.
				int turnsRemaining = mission.launchTurn - currentTurn;
				bool crewed = mission.template.IsCrewed;
				// The first callback opens planned missions on the agency's stored copy, looked up
				// by guid at that moment; the second returns to the default context.
				astroController.clientViewer.ShowApprovalPopupLaunch(missionName, missionIcon, currentTurn, turnsRemaining, crewed, delegate() {
					Mission agencyMission = agency.missions.Find((Mission x) => { return x.guid == mission.guid;});
					MissionControl.Open(MissionControl.EState.PlannedMissions, agencyMission);
				}, delegate() {
					astroController.clientViewer.EnterDefaultContext();
				});
			}
		}
		public override void OnSetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
			Mission agencyMission = mission.agency.missions.Find((Mission x) => { return x.guid == mission.guid; });
			if (agencyMission != null) {
				base.gameObject.SetActive(!agencyMission.isScheduled);
			}
		}
	}
}
