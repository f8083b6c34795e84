using System;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles tutorial validation related to the payload select screen
	/// </summary>
	[System.Serializable]
	public class PayloadSelectScreenTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The payload select screen state this is valid for
		/// </summary>
		[Tooltip( "The payload select screen state this is valid for" )]
		public View.PayloadSelectScreen.EView view;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( agency == null || simulation == null ) return false;

			// A missing payload select screen fails the check rather than matching any view.
			var selectScreen = View.ClientViewer.GetViewElement<View.PayloadSelectScreen>();
			return (selectScreen != null) && selectScreen.View == view;
		}
	}
}
