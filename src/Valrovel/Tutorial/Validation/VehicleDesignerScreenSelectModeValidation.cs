using System;
using UnityEngine;

using static Valrovel.Data;
using Valrovel.View;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles validation related to the vehicle designer's select mode
	/// </summary>
	[System.Serializable]
	public class VehicleDesignerScreenSelectModeValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The select mode this is valid for
		/// </summary>
		[Tooltip( "The select mode this is valid for" )]
		public View.VehicleDesigner.VehicleDesignerSelectVehicle.EMode mode;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, Simulation simulation, Mission mission ) {
			// The controller and client viewer must exist before the screen lookup, otherwise the
			// check fails.
			if( agency == null || simulation == null
				|| View.Controller.Instance == null || View.Controller.Instance.clientViewer == null
			) {
				return false;
			}

			var vehicleDesigner = View.ClientViewer.GetViewElement<View.VehicleDesignerScreen>();
			if( vehicleDesigner == null ) return false;

			// The select-vehicle element must be active in the designer; otherwise the check
			// fails.
			if( !vehicleDesigner.IsElementActive<View.VehicleDesigner.VehicleDesignerSelectVehicle>() ) return false;

			return vehicleDesigner.GetSelectMode == mode;
		}
	}
}
