/*
 * Cancel button, always Active, that returns a scheduled mission to editing. On click it finds the
 * agency's stored copy of the mission by guid and compares it with the edited mission. A changed
 * training type, a changed crew count or any crew member missing from the stored copy brings up a
 * confirmation popup; otherwise it reschedules at once. It is visible only while the stored
 * mission is scheduled, not complete, and the mission is at phase index 0.
 */
using System;
using System.Linq;
using Valrovel.View;
using Valrovel.Model;
using DG.Tweening;
using UnityEngine;

namespace Valrovel.View {
	public class MissionPlanTrainingAndLaunchCancelButton : MissionPlanTrainingAndLaunchButton {
		public override MissionPlanTrainingAndLaunchButton.EState GetState(Mission mission) {
			return MissionPlanTrainingAndLaunchButton.EState.Active;
		}

		public override void OnClick(Mission mission) {
			Agency agency = mission.agency;
			Controller controller = Controller.Instance;
			Mission agencyMission = agency.missions.Find((Mission x) => { return x.guid == mission.guid;});

			// Sends the edited mission's crew guids, training, launch turn and recommendation with
			// plan state Editing, removes the upcoming launch event keyed by the mission guid,
			// then opens planned missions on the stored copy.
			Action reschedule = delegate() {
				controller.clientViewer.client.Send(new NetMessages.MissionScheduleOrReschedule {
					agency = agency,
					missionGuid = mission.guid,
					astronauts = mission.astronauts.Select((CrewMember a) => { return a.guid; }).ToArray<string>(),
					missionTraining = mission.missionTraining,
					launchTurn = mission.launchTurn,
					launchRecommendation = mission.launchRecommendation,
					planState = Mission.EPlanState.Editing
				}, true);
				controller.simulation.EventLog.RemoveUpcoming("MissionLaunch_" + mission.guid);
				MissionControl.Open(MissionControl.EState.PlannedMissions, agencyMission);
			};

			// Crew order doesn't matter: a stored crew of A and B against an edited crew of A and
			// C has equal counts, but C isn't stored, so the warning shows.
			bool requireWarning = 
				mission.missionTraining.type != agencyMission.missionTraining.type ||
				mission.astronauts.Count != agencyMission.astronauts.Count || 
				mission.astronauts.Any(a1 => !agencyMission.astronauts.Any(a2 => a1.guid == a2.guid));

			if (requireWarning) {

				GenericPopupElement popup = controller.clientViewer.GetPopup<GenericPopupElement>(controller.clientViewer.genericPopupPrefab, true, true);

				// The cancel option has no action, so reschedule runs only through the confirm
				// option.
				popup.Setup("MissionControl_CrewTrainingLaunch_Scrap_Message_Title", "MissionControl_CrewTrainingLaunch_Scrap_Message_Description", false, 
					new GenericPopupElement.Option("MissionControl_CrewTrainingLaunch_Scrap_Message_Cancel", UIAction.Navigate_Cancel, null),
					new GenericPopupElement.Option("MissionControl_CrewTrainingLaunch_Scrap_Message_Confirm", UIAction.Navigate_Additional_Action_1, reschedule)
				);
				popup.variables.Set("name", ScriptableObjectSingleton<Localisation>.instance.Localise(mission.LocalisationTag(), null));
			} else {
				reschedule();
			}
		}
		public override void OnSetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
			Mission agencyMission = mission.agency.missions.Find((Mission x) => { return x.guid == mission.guid; });
			if (agencyMission != null) {
				// If the agency has no mission with this guid, visibility is left unchanged.
				base.gameObject.SetActive(agencyMission.isScheduled && !agencyMission.IsComplete && mission.currentPhaseIndex == 0);
			}
		}
	}
}
