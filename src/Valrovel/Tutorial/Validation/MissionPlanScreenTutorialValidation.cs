using System;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles tutorial validation related to the mission plan screen
	/// </summary>
	[System.Serializable]
	public class MissionPlanScreenTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The mission plan screen state this is valid for
		/// </summary>
		[Tooltip( "The mission plan screen state this is valid for" )]
		public View.MissionPlanScreen.EState state;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			// The screen state is derived from the mission argument, which itself is not
			// null-checked here.
			if( agency == null || simulation == null ) return false;

			return View.MissionControl.S_GetMissionPlanState( mission ) == state;
		}
	}
}
