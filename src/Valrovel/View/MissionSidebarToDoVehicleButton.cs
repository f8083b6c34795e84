/*
 * Shows the launch-vehicle to-do entry for a mission, reporting whether a saved vehicle is still
 * being built, and opens the vehicle tab of the mission plan when clicked.
 */
using static Valrovel.Data;
using System.Linq;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarToDoVehicleButton : MissionSidebarToDoButton
	{
		public override EState GetState(Mission mission)
		{
			// The vehicle step unlocks for sounding-rocket templates or once the payload is ready;
			// otherwise the entry is Locked.
			if (mission.template.IsSoundingRocking || (mission.Payload != null && mission.Payload.IsReady))
			{
				// If specific vehicle?
				if (mission.vehicle != null && !mission.vehicle.isTemp)
				{
					// A non-temp vehicle is matched by guid in the agency's vehicles: ready hides
					// the entry, and still building makes it Active. A temp vehicle, no vehicle or
					// no match falls through to Available.
					var realVehicle = mission.agency.vehicles.FirstOrDefault(x => x.guid == mission.vehicle.guid);
					if (realVehicle != null)
					{
						if (realVehicle.isReady) return EState.Hidden;
						else return EState.Active;
					}
				}

				// Default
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
				case EState.Locked:
					selectable.interactable = false;
					break;

				case EState.Active:
					// This repeats the GetState lookup and relies on Active only being returned
					// when a matching vehicle was found.
					var realVehicle = mission.agency.vehicles.FirstOrDefault(x => x.guid == mission.vehicle.guid);
					SetActiveText(ScriptableObjectSingleton<Localisation>.instance.Localise("MissionControl_ToDo_BuildingVehicle", new() {{ "months", realVehicle.remainingConstructionTime.ToString() }}));
					selectable.interactable = true;
					break;

				default:
					selectable.interactable = true;
					break;
			}
		}

		public override void OnClick(Mission mission)
		{
			MissionControl.MissionPlan.Setup(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Vehicle);
		}
	}
}
