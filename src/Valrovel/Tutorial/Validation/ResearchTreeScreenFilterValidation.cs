using System;
using System.Linq;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles validation that a filter is the way we need
	/// </summary>
	[System.Serializable]
	public class ResearchTreeScreenFilterValidation : BaseTutorialValidation
	{
		public enum ECheck
		{
			Filter_VehicleDesigns_HasAtLeastOne,
			Filter_Missions_HasAtLeastOne_ExcludeSoundingRocket
		}

		/// <summary>
		/// The type of check we want to do for this validation
		/// </summary>
		[Tooltip( "The type of check we want to do for this validation" )]
		public ECheck check;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( View.Controller.Instance == null || View.Controller.Instance.clientViewer == null ) return false;

			var research = View.ClientViewer.GetViewElement<View.ResearchTreeScreen>();
			if( research == null ) return false;

			// Both filter checks apply only to the Vehicles tree; any other last viewed tree
			// fails.
			if( research.LastViewedTree != TechTrees.TechTree.Type.Vehicles ) return false;

			switch( check ) {
				case ECheck.Filter_VehicleDesigns_HasAtLeastOne: return research.TreeState.FilteredPartsCount > 0;
				// Passes only when at least one planned mission in the tree state is not a
				// sounding rocket.
				case ECheck.Filter_Missions_HasAtLeastOne_ExcludeSoundingRocket: return research.TreeState.GetPlannedMissions().Any( m => !m.template.IsSoundingRocking );
				default: {
						// An unhandled check value is logged as an error and fails.
						Debug.LogError( "[ResearchTreeScreenFilterValidation] Unsupported check type" );
						return false;
					}
			}
		}
	}
}
