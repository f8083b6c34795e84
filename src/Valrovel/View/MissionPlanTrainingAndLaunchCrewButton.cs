/*
 * Crew button that opens crew assignment for missions that need crew and aren't yet scheduled.
 * OnSetState refreshes the minimum crew text and the assignment panel in every state, and when
 * Disabled picks which disabled object to show. SetAstronautWarning hides the panel, shows a
 * warning and forces the button non-interactable when the agency has no astronaut training
 * building and the mission needs crew. Because OnSetState runs after the base sets interactable,
 * that forced value holds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
	public class MissionPlanTrainingAndLaunchCrewButton : MissionPlanTrainingAndLaunchButton {
		[SerializeField]
		private AutoLocalise minCrewText = null;
		[SerializeField]
		private CrewAssignmentPanel crewAssignmentPanel = null;
		[SerializeField]
		private GameObject[] disabledStates = null;

		[Header("Warning")]
		[SerializeField]
		private RectTransform astronautWarningObject = null;
		[SerializeField]
		private WarningIcon astronautWarningIcon = null;
		[SerializeField]
		private AutoLocalise astronautWarningMessage = null;

		public override void AstroInitialise(Controller astroController) {
			this.crewAssignmentPanel.AstroInitialise(astroController);
		}
		/// <summary>
		/// Disabled when no crew is needed or the mission is already scheduled.
		/// </summary>
		public override MissionPlanTrainingAndLaunchButton.EState GetState(Mission mission) {
			if (mission.template.minCrew <= 0) {
				return MissionPlanTrainingAndLaunchButton.EState.Disabled;
			}
			if (mission.isScheduled) {
				return MissionPlanTrainingAndLaunchButton.EState.Disabled;
			}
			return MissionPlanTrainingAndLaunchButton.EState.Active;
		}
		public override void OnClick(Mission mission) {
			Controller.Instance.clientViewer.EnterCrewContext(mission);
		}
		public override void OnSetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
			switch (state) {
			case EState.Disabled:
				// The minimum crew count is passed to the text as a string.
				minCrewText.variables.Set("value", mission.template.minCrew.ToString());
				crewAssignmentPanel.Refresh(mission);
				CheckDisableType(mission);
				SetAstronautWarning(mission);
				break;
			case EState.Active:
			case EState.Selected:
				minCrewText.variables.Set("value", mission.template.minCrew.ToString());
				crewAssignmentPanel.Refresh(mission);
				SetAstronautWarning(mission);
				break;
			}
			
		}
		/// <summary>
		/// Logs an error and returns if the screen has no agency; an exact
		/// "Building_AstronautTraining" blueprint id hides the warning and ends the method.
		/// </summary>
		public void SetAstronautWarning(Mission mission) {
			Agency agency = Screen.agency;
			if (agency == null) {
				Debug.LogError("Agency is null");
				return;
			}
			foreach (Data.Building building in agency.buildings) {
				if (building.blueprintId == "Building_AstronautTraining") {
					astronautWarningObject.gameObject.SetActive(false);
					return;
				}
			}
			if (mission.template.minCrew > 0) {
				crewAssignmentPanel.gameObject.SetActive(false);
				astronautWarningObject.gameObject.SetActive(true);
				button.interactable = false;
			}
			else {
				astronautWarningObject.gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// Needs at least two entries: index 1 shows for a crewed mission that is scheduled, and
		/// index 0 for other disabled cases, such as a mission needing no crew.
		/// </summary>
		private void CheckDisableType(Mission mission) {
			if (mission.template.minCrew > 0 && mission.isScheduled) {
				disabledStates[0].SetActive(false);
				disabledStates[1].SetActive(true);
			}
			else {
				disabledStates[0].SetActive(true);
				disabledStates[1].SetActive(false);
			}
		}
	}
}
