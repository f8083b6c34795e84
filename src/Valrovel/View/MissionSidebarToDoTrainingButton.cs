/*
 * Shows the crew-training to-do entry for a mission, unlocked by a ready vehicle, and opens the
 * training tab of the mission plan when clicked.
 */
using static Valrovel.Data;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarToDoTrainingButton : MissionSidebarToDoButton
	{
		public override EState GetState(Mission mission)
		{
			// Locked until a vehicle exists and is ready; after that it is hidden once the mission
			// is scheduled and Available before that.
			if (mission.vehicle != null && mission.vehicle.isReady)
			{
				if (mission.isScheduled)
					return EState.Hidden;
				else
					return EState.Available;
			}
			else
			{
				return EState.Locked;
			}
		}

		public override void OnSetState(Mission mission, EState state)
		{
			Selectable selectable = GetComponent<Selectable>();

			switch (state)
			{
				// Only Locked disables the button, and every other state leaves it interactable.
				case EState.Locked:
					selectable.interactable = false;
					break;

				default:
					selectable.interactable = true;
					break;
			}
		}

		public override void OnClick(Mission mission)
		{
			MissionControl.MissionPlan.Setup(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Training);
		}
	}
}
