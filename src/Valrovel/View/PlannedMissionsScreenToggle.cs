/*
 * One entry in the planned-missions list: it shows the mission's label and an action-needed icon.
 * When the toggle turns on, it pushes the mission into the screen's selection and sets up the
 * mission plan and sidebar. The pooler calls Initialise once; SetMission then stores the screen,
 * the mission and an optional preferred plan state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class PlannedMissionsScreenToggle : MonoBehaviour
	{
		#region Public Interface

		public Mission Mission { get; private set; }

		#endregion // Public Interface

		#region Serialized Data

		[SerializeField] private AutoLocalise buttonText;
		[SerializeField] private Image iconMission;
		[SerializeField] private Toggle toggle;

		[Header("Animation")]
		[SerializeField] private Animator animator;
		[SerializeField] private string toggleParameter = "Toggled";

		private PlannedMissionsScreen screen;
		/// <summary>
		/// Preferred plan tab; null means one is worked out from the mission when the entry is
		/// selected.
		/// </summary>
		private MissionPlanScreen.EState? missionPlanState;
		
		#endregion // Serialized Data

		#region Public Functions

		public void Initialise()
		{
			// The animator bool follows the toggle, but only turning on triggers selection.
			toggle.onValueChanged.AddListener((bool isOn) =>
			{
				SetAnimatorBool(toggle.isOn);
				if (isOn)
					SetMission();
			});
		}

		public void SetMission(PlannedMissionsScreen screen, Mission mission, MissionPlanScreen.EState? missionPlanState = null)
		{
			this.screen = screen;
			this.missionPlanState = missionPlanState;
			this.Mission = mission;

			iconMission.gameObject.SetActive(MissionRequiresAction(mission));

			buttonText.tag = mission.LocalisationTag();
			// Installation entries swap the label for "Installation_" plus the matching
			// installation's context, keeping the mission tag if no installation matches.
			if (missionPlanState == MissionPlanScreen.EState.Installation)
			{
				var installation = System.Array.Find(screen.client.simulation.gamedata.installations, i => i.id == mission.template.installationId);
				if (installation != null)
				{
					var context = installation.LocalisationContext(screen.agency.type);
					buttonText.tag = "Installation_" + context;
				}
			}
		}
		
		private void SetMission()
		{
			if (Mission == null) return;
			
			// For non-installation entries, a stored state is kept only if this mission is already
			// the screen's selection. After Setup(A, Payload), A's entry opens Payload, while B's
			// entry clears its state and gets one from S_GetMissionPlanState.
			if (missionPlanState != MissionPlanScreen.EState.Installation)
			{
				if (screen.SelectedMission == null || Mission.guid != screen.SelectedMission.guid)
					missionPlanState = null;
			}
			
			// The selection goes to MissionControl.PlannedMissions rather than the stored screen
			// field.
			MissionControl.PlannedMissions.SetSelectedMission(Mission, missionPlanState == MissionPlanScreen.EState.Installation);
			missionPlanState = missionPlanState ?? MissionControl.S_GetMissionPlanState(Mission);
			
			MissionControl.MissionPlan.Setup(MissionControl.EState.PlannedMissions, Mission, missionPlanState.Value);
			MissionControl.MissionSidebar.Setup(MissionControl.EState.PlannedMissions, Mission, missionPlanState.Value);
		}

		public void Select()
		{
			// A Toggle fires onValueChanged only when its value changes, so an entry that is
			// already on runs selection directly.
			if (toggle.isOn)
			{
				SetAnimatorBool(true);
				SetMission();
			}
			else
			{
				toggle.SelectAndSetOn();
			}
		}

		private void SetAnimatorBool(bool isOn) => animator.SetBool(toggleParameter, isOn);
		private static bool MissionRequiresAction(Mission mission) => mission != null && mission.RequiresAction();

		#endregion // Public Functions
	}
}
