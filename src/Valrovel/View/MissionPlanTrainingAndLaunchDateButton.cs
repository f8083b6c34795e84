/*
 * Launch date button that opens the calendar to pick a launch turn, and shows the chosen date, its
 * recommendation and a launchpad warning. GetState stores in hasLaunchpad whether the agency has a
 * launchpad for the vehicle, and OnSetState reads it, so it relies on GetState running first
 * within the same SetMission call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
	public class MissionPlanTrainingAndLaunchDateButton : MissionPlanTrainingAndLaunchButton {
		[SerializeField]
		private GameObject launchDateSetObject = null;
		[SerializeField]
		private AutoLocalise dateText = null;
		[SerializeField]
		private AutoLocalise recommedationText = null;
		[SerializeField]
		private GameObject launchpadWarning = null;
		[SerializeField]
		private LocalisationVariables launchpadWarningVariables = null;

		/// <summary>
		/// Reset to true at the start of every GetState; it becomes false only when a vehicle is
		/// set and the agency lacks its launchpad.
		/// </summary>
		private bool hasLaunchpad;

		/// <summary>
		/// Checks in order: scheduled gives Disabled with no launchpad warning, a missing launchpad
		/// gives Disabled with the warning, then crew and training are checked.
		/// </summary>
		public override MissionPlanTrainingAndLaunchButton.EState GetState(Mission mission) {
			hasLaunchpad = true;
			Simulation simulation = Controller.Instance.simulation;
			if (mission.isScheduled) {
				return MissionPlanTrainingAndLaunchButton.EState.Disabled;
			}

			if (mission.vehicle != null) {
				// The size is used only to fill the warning text.
				Data.Effect.Type size = Simulation.GetLaunchpadSize(Simulation.GetVehicleSize(mission.vehicle));
				if (!simulation.AgencyHasVehicleLaunchpad(mission.agency, mission.vehicle)) {
					launchpadWarningVariables.Set("launchpad", size);
					hasLaunchpad = false;
					return MissionPlanTrainingAndLaunchButton.EState.Disabled;
				}
			}
			// Disabled while crew is short, or while training is available but still None.
			if (mission.AstronautCount < mission.template.minCrew || (simulation != null && simulation.IsMissionTrainingAvailable(mission) && mission.missionTraining.type == Data.MissionTraining.EType.None)) {
				return MissionPlanTrainingAndLaunchButton.EState.Disabled;
			}
			return MissionPlanTrainingAndLaunchButton.EState.Active;
		}
		public override void OnClick(Mission mission) {
			// Both callbacks reopen planned missions on the same mission.
			Controller.Instance.clientViewer.EnterCalendarScheduleState(mission, delegate() {
				this.Exit(mission);
			}, delegate() {
				this.Exit(mission);
			});
		}
		private void Exit(Mission mission) {
			MissionControl.Open(MissionControl.EState.PlannedMissions, mission);
		}
		public override void OnSetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
			// Interactable in the Active and Selected states.
			this.button.interactable = (state != EState.Disabled);
			// A negative launch turn means no date is set; turn 0 counts as set.
			if (mission.launchTurn >= 0) {
				launchDateSetObject.SetActive(true);
				this.dateText.variables.Set("date", (Controller.Instance.simulation.gamedata.FormatDate(mission.launchTurn)));
				// The recommendation is localised with the tag "Launch_Recommendation_" followed
				// by the mission's value.
				this.recommedationText.variables.Set("recommendation", ScriptableObjectSingleton<Localisation>.instance.Localise("Launch_Recommendation_" + mission.launchRecommendation, null));
			}
			else {
				launchDateSetObject.SetActive(false);
			}
			// The warning shows only when the last GetState found no launchpad.
			launchpadWarning.SetActive(!hasLaunchpad);
		}
	}
}
