/*
 * Shows a sidebar to-do entry for a mission's payload, based on whether a saved payload is still
 * being built, and opens the payload tab of the mission plan when clicked.
 */
using static Valrovel.Data;
using System.Linq;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarToDoPayloadButton : MissionSidebarToDoButton
	{
		public override EState GetState(Mission mission)
		{
			// A saved payload is looked up by guid in the agency's payloads: ready hides the entry
			// and still building makes it Active. With no payload, a temp one or no match, the
			// entry is Available unless the template IsSoundingRocking.
			if(mission.Payload != null && !mission.Payload.IsTemp)
			{
				var payload = mission.agency.payloads.FirstOrDefault(x => x.guid == mission.Payload.guid);
				if (payload != null)
				{
					if (payload.IsReady) return EState.Hidden;
					else return EState.Active;
				}
			}
			
			if (!mission.template.IsSoundingRocking) return EState.Available;
			return EState.Hidden;
		}

		public override void OnSetState(Mission mission, EState state)
		{
			Selectable selectable = GetComponent<Selectable>();

			switch (state)
			{
				case EState.Locked:
					selectable.interactable = false;
					break;

				case EState.Active:
					// This repeats the GetState lookup and relies on Active only being returned
					// when a matching payload was found.
					var payload = mission.agency.payloads.FirstOrDefault(x => x.guid == mission.Payload.guid);
					SetActiveText(ScriptableObjectSingleton<Localisation>.instance.Localise("MissionControl_ToDo_BuildingPayload", new() {{ "months", payload.RemainingConstructionTime.ToString() }}));
					selectable.interactable = true;
					break;

				default:
					selectable.interactable = true;
					break;
			}
		}

		public override void OnClick(Mission mission)
		{
			MissionControl.MissionPlan.Setup(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Payload);
		}
	}
}
