using System;
using System.Linq;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles validation related to Buildings
	/// </summary>
	[System.Serializable]
	public class BuildingTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// All the different types of building checks we want to perform
		/// </summary>
		public enum EBuildingCheck
		{
			NotConstructingOrConstructed,
			Constructing,
			Constructed,
			NotConstructed,
		}

		/// <summary>
		/// The check type we want to perform
		/// </summary>
		[Tooltip( "The check type we want to perform" )]
		public EBuildingCheck check;

		/// <summary>
		/// The id we want to check for the building
		/// </summary>
		[Tooltip( "The id we want to check for the building" )]
		public string id = string.Empty;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( agency == null || simulation == null ) return false;

			switch( check ) {
				// The id match ignores case, so a building whose construction has merely started
				// already fails this check.
				case EBuildingCheck.NotConstructingOrConstructed: return !agency.buildings.Any( b => string.Equals( b.Blueprint.id, id, StringComparison.OrdinalIgnoreCase ) );
				// A building counts as under construction only while its IsComplete is false; a
				// finished building of the same id never passes here.
				case EBuildingCheck.Constructing: return agency.buildings.Any( b => string.Equals( b.Blueprint.id, id, StringComparison.OrdinalIgnoreCase ) && !b.IsComplete );
				// Completion is asked of the simulation rather than read from agency.buildings,
				// unlike the two checks above.
				case EBuildingCheck.Constructed: return simulation.HasAgencyCompletedBuilding( agency, id );
				case EBuildingCheck.NotConstructed: return !simulation.HasAgencyCompletedBuilding( agency, id );
				default: return false;
			}
		}
	}
}
