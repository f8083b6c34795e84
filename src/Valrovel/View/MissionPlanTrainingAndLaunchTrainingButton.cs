/*
 * Training button that opens the training screen and shows one of three panels: training set, not
 * set, or locked. It is Active only when the crew requirement is met, training is available and
 * the mission isn't scheduled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
	public class MissionPlanTrainingAndLaunchTrainingButton : MissionPlanTrainingAndLaunchButton {
		[Header("Training Set")]
		[SerializeField]
		private GameObject trainingSetObject = null;
		[SerializeField]
		private Image trainingSetIcon = null;
		[SerializeField]
		private AutoLocalise trainingSetTitle = null;
		[SerializeField]
		private AutoLocalise trainingSetDesciption = null;

		[Header("Training Not Set")]
		[SerializeField]
		private GameObject trainingNotSetObject = null;

		[Header("Training Locked")]
		[SerializeField]
		private GameObject trainingLockedObject = null;

		public override MissionPlanTrainingAndLaunchButton.EState GetState(Mission mission) {
			Simulation simulation = Controller.Instance.simulation;
			// With minCrew 3 and two astronauts assigned, the state is Disabled whatever the
			// training.
			if ((mission.template.minCrew > 0 && mission.astronauts.Count < mission.template.minCrew) || (simulation != null && !simulation.IsMissionTrainingAvailable(mission)) || mission.isScheduled) {
				return MissionPlanTrainingAndLaunchButton.EState.Disabled;
			}
			return MissionPlanTrainingAndLaunchButton.EState.Active;
		}
		public override void OnClick(Mission mission) {
			MissionTrainingScreen.Open(mission);
		}
		public override void OnSetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
			Simulation simulation = Controller.Instance.simulation;
			// Interactable in the Active and Selected states.
			this.button.interactable = (state != EState.Disabled);
			// Any training other than None counts as set. None shows locked if training is
			// unavailable, and not set otherwise.
			if (mission.missionTraining.type != Data.MissionTraining.EType.None) {
				this.trainingSetObject.gameObject.SetActive(true);
				this.trainingNotSetObject.gameObject.SetActive(false);
				this.trainingLockedObject.gameObject.SetActive(false);
				// The icon and both text tags come from the mission's current training.
				this.trainingSetIcon.sprite = ViewData.GetMissionTrainingSprite(mission.missionTraining.type);
				this.trainingSetTitle.tag = mission.missionTraining.TitleTag;
				this.trainingSetDesciption.tag = mission.missionTraining.DescriptionTagShort;
				return;
			}
			if (simulation != null && !simulation.IsMissionTrainingAvailable(mission)) {
				this.trainingSetObject.gameObject.SetActive(false);
				this.trainingNotSetObject.gameObject.SetActive(false);
				this.trainingLockedObject.gameObject.SetActive(true);
				return;
			}
			this.trainingSetObject.gameObject.SetActive(false);
			this.trainingNotSetObject.gameObject.SetActive(true);
			this.trainingLockedObject.gameObject.SetActive(false);
		}
	}
}
