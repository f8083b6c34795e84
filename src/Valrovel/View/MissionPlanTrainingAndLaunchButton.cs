/*
 * Base for the mission plan buttons: each subclass decides a state for a mission and handles
 * clicks, and this class rewires the Unity button and shows the objects mapped to that state.
 * SetMission computes the state once and replaces all click listeners with one that calls OnClick
 * only when that state was Active. SetState then sets interactable, hides every mapped object,
 * shows the ones for the state, and finally calls OnSetState, so subclasses can override
 * interactable or visibility afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valrovel.View {
	public abstract class MissionPlanTrainingAndLaunchButton : ScreenElement<MissionPlanScreen> {
		public enum EState {
			Disabled,
			Active,
			Selected
		}
		[Serializable]
		private struct StateMapping {
			public MissionPlanTrainingAndLaunchButton.EState state;

			public GameObject[] stateObjects;
		}

		[SerializeField]
		protected Button button;
		[SerializeField]
		private MissionPlanTrainingAndLaunchButton.StateMapping[] stateMapper = new MissionPlanTrainingAndLaunchButton.StateMapping[0];

		public abstract MissionPlanTrainingAndLaunchButton.EState GetState(Mission mission);

		public abstract void OnClick(Mission mission);

		/// <summary>
		/// Invoke goes through the listener set in SetMission, so a non-Active state still ignores
		/// the press.
		/// </summary>
		public void GamepadConfirmAction() {
			if (this.button.interactable) {
				this.button.onClick.Invoke();
			}
		}
		public void SetMission(Mission mission) {
			MissionPlanTrainingAndLaunchButton.EState state = GetState(mission);
			// Clearing first leaves exactly one listener per SetMission call; otherwise listeners
			// bound to older missions would pile up and fire together.
			this.button.onClick.RemoveAllListeners();
			this.button.onClick.AddListener(delegate() {
				// The state is captured when SetMission runs, not checked again at click time.
				if (state == EState.Active) {
					OnClick(mission);
				}
			});
			SetState(mission, state);
		}

		/// <summary>
		/// Everything is hidden before the matching objects are shown, so an object listed under
		/// several states ends visible when one of them is current.
		/// </summary>
		private void SetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
			this.button.interactable = state == EState.Active;
			for (int i = 0; i < this.stateMapper.Length; i++) {
				MissionPlanTrainingAndLaunchButton.StateMapping stateMapping = this.stateMapper[i];
				GameObject[] stateObjects = stateMapping.stateObjects;
				for (int j = 0; j < stateObjects.Length; j++) {
					GameObject gameObject = stateObjects[j];
					gameObject.SetActive(false);
				}
			}
			for (int k = 0; k < this.stateMapper.Length; k++) {
				MissionPlanTrainingAndLaunchButton.StateMapping stateMapping = this.stateMapper[k];
				if (state == stateMapping.state) {
					GameObject[] stateObjects = stateMapping.stateObjects;
					for (int l = 0; l < stateObjects.Length; l++) {
						GameObject gameObject = stateObjects[l];
						gameObject.SetActive(true);
					}
				}
			}
			OnSetState(mission, state);
		}

		/// <summary>
		/// Does nothing by default; it runs last in SetState.
		/// </summary>
		public virtual void OnSetState(Mission mission, MissionPlanTrainingAndLaunchButton.EState state) {
		}
	}
}
