using System;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles tutorial validation related to the crew screen
	/// </summary>
	[System.Serializable]
	public class CrewScreenTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The crew screen state this is valid for
		/// </summary>
		[Tooltip( "The crew screen state this is valid for" )]
		public View.CrewPanelMemberList.Source currentMode;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( agency == null || simulation == null ) return false;

			// The crew screen is looked up each call; if it is not present the check fails instead
			// of matching any mode.
			var crewScreen = View.ClientViewer.GetViewElement<View.CrewScreen>();
			if( crewScreen == null ) return false;

			// Passes only when the screen's current mode equals the configured one.
			return crewScreen.CrewScreenMode == currentMode;
		}
	}
}
