/*
 * Tutorial check on the vehicle designer screen's state. It reports false whenever that screen
 * view element is missing. Otherwise the configured ECheck chooses what to test. Some checks test
 * which part list is open, some test the upper or booster part of the temporary vehicle being
 * designed, and some test both. A part counts as empty when it is null or its id is "none", in any
 * case.
 */
using System;
using Valrovel.View;
using Valrovel.View.VehicleDesigner;
using static Valrovel.Data;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
	[Serializable]
	public class VehicleDesignerScreenValidation : BaseTutorialValidation
	{
		/// <summary>
		/// Checks whose names start with Selecting test open panels; CurrentlyViewed checks combine
		/// an open list with a chosen part; Selected checks test only the temporary vehicle's
		/// parts.
		/// </summary>
		public enum ECheck
		{
			Selecting_None,
			Selecting_Upper,
			Selecting_Booster,
			CurrentlyViewed_Upper_IsNotNone,
			CurrentlyViewed_Booster_IsNotNone,
			Selected_Upper_IsNone,
			Selected_Upper_IsNotNone,
			Selected_Booster_IsNone,
			Selected_Booster_IsNotNone,
			Selected_Booster_IsShuttle
		}
		
		[Tooltip("The Check to perform")]
		public ECheck check;
		
		public override bool IsValid(Agency agency, Simulation simulation, Mission mission)
		{
			var vehicleDesignerScreen = ClientViewer.GetViewElement<VehicleDesignerScreen>();
			if (vehicleDesignerScreen == null)
			{
				return false;
			}
			
			switch (check)
			{
				// True while the vehicle picker is open in designer mode and no part list is open
				// on top of it.
				case ECheck.Selecting_None:
				{
					return vehicleDesignerScreen.IsElementActive<VehicleDesignerSelectVehicle>() 
					       && vehicleDesignerScreen.GetSelectMode == VehicleDesignerSelectVehicle.EMode.Designer
					       && !vehicleDesignerScreen.IsElementActive<VehicleDesignerPartList>();
				}
				case ECheck.Selecting_Upper:
				{
					// Each list check requires the part list to be active and showing the matching
					// list mode.
					return vehicleDesignerScreen.IsElementActive<VehicleDesignerPartList>(out var partListUpper)
					       && partListUpper.CurrentListMode == VehicleDesignerPartList.ListMode.Upper;
				}
				case ECheck.Selecting_Booster:
				{
					return vehicleDesignerScreen.IsElementActive<VehicleDesignerPartList>(out var partListBooster)
					       && partListBooster.CurrentListMode == VehicleDesignerPartList.ListMode.Booster;
				}
				// The list must be showing upper parts and the temporary vehicle must already have
				// a real upper part.
				case ECheck.CurrentlyViewed_Upper_IsNotNone:
				{
					return vehicleDesignerScreen.IsElementActive<VehicleDesignerPartList>(out var partListViewUpper)
					       && partListViewUpper.CurrentListMode == VehicleDesignerPartList.ListMode.Upper
					       && !PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.upper);
				}
				case ECheck.CurrentlyViewed_Booster_IsNotNone:
				{
					return vehicleDesignerScreen.IsElementActive<VehicleDesignerPartList>(out var partListViewBooster)
					       && partListViewBooster.CurrentListMode == VehicleDesignerPartList.ListMode.Booster
					       && !PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.booster);
				}
				case ECheck.Selected_Upper_IsNone:
				{
					return PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.upper);
				}
				case ECheck.Selected_Upper_IsNotNone:
				{
					return !PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.upper);
				}
				case ECheck.Selected_Booster_IsNone:
				{
					return PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.booster);
				}
				case ECheck.Selected_Booster_IsNotNone:
				{
					return !PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.booster);
				}
				// Passes only with a real booster and the temporary vehicle flagged as a shuttle.
				case ECheck.Selected_Booster_IsShuttle:
				{
					return !PartIsNullOrNone(vehicleDesignerScreen.DesignerState.TempVehicle.booster)
					       && vehicleDesignerScreen.DesignerState.TempVehicle.isShuttle;
				}
				// An enum value with no case logs an error and falls through to the false return.
				default:
				{
					Debug.LogError("[VehicleDesignerScreenValidation] Unsupported type passed");
					break;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Treats a null part and a part with id "none", compared without case, as the same empty
		/// slot.
		/// </summary>
		private bool PartIsNullOrNone(VehiclePart part)
		{
			return part == null || string.Equals(part.id, "none", StringComparison.OrdinalIgnoreCase);
		}
	}
}
