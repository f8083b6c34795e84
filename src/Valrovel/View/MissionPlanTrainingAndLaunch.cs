/*
 * Holds the mission plan's crew, training, launch, confirm and cancel buttons as type-tagged
 * inspector entries. It forwards initialisation, mission changes and the gamepad confirm action to
 * them. The stage counts as complete once the mission is scheduled.
 */
using System;
using Valrovel.Model.Modifiers;
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
	public class MissionPlanTrainingAndLaunch : MissionPlanScreenElement {
		[Serializable]
		private struct ButtonMapping {
			/// <summary>
			/// Only GamepadConfirmAction reads this, to find the Confirm entries.
			/// </summary>
			public MissionPlanTrainingAndLaunch.EButtonType type;

			public MissionPlanTrainingAndLaunchButton button;
		}

		public enum EButtonType {
			Crew,
			Training,
			Launch,
			Confirm,
			Cancel
		}
		[SerializeField]
		private MissionPlanTrainingAndLaunch.ButtonMapping[] buttonMapper = new MissionPlanTrainingAndLaunch.ButtonMapping[0];

		public override void AstroInitialise(Controller astroController) {
			for (int i = 0; i < this.buttonMapper.Length; i++) {
				MissionPlanTrainingAndLaunch.ButtonMapping buttonMapping = this.buttonMapper[i];
				// Each button is given this element's screen along with the controller.
				buttonMapping.button.AstroInitialise(astroController, base.Screen);
			}
		}
		/// <summary>
		/// Every Confirm entry receives the action; with none mapped the press does nothing.
		/// </summary>
		public override void GamepadConfirmAction() {
			foreach (ButtonMapping mapping in this.buttonMapper) {
				if (mapping.type == EButtonType.Confirm) {
					mapping.button.GamepadConfirmAction();
				}
			}
		}
		/// <summary>
		/// A null mission hides the element; otherwise each button recomputes its own state for the
		/// mission.
		/// </summary>
		public override void SetMission(Mission mission) {
			if (mission == null) {
				SetActive(false);
				return;
			}
			for (int i = 0; i < this.buttonMapper.Length; i++) {
				MissionPlanTrainingAndLaunch.ButtonMapping buttonMapping = this.buttonMapper[i];
				buttonMapping.button.SetMission(mission);
			}
		}
		public override bool IsStageComplete(Mission mission) {
			if (mission == null) {
				return false;
			}
			return mission.isScheduled;
		}
	}
}
