using System;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Validation based on the current era
	/// </summary>
	[System.Serializable]
	public class EraTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The different types of checks we can do
		/// </summary>
		public enum EEraCheck
		{
			LessThan,
			LTE,
			Equal,
			GTE,
			GreaterThan,
		}

		/// <summary>
		/// The check type we want to perform
		/// </summary>
		[Tooltip( "The check type we want to perform" )]
		public EEraCheck check;

		/// <summary>
		/// The value we will pass through to the check
		/// </summary>
		[Tooltip( "The value we will pass through to the check" )]
		public int value;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( simulation == null || simulation.universe == null ) return false;

			// Only simulation is null-checked above, so a null agency reaches this read.
			var agencyEra = agency.era;

			switch( check ) {
				// The agency era sits on the left, so LessThan passes when the agency era is
				// below value: value 2 and era 3 gives false.
				case EEraCheck.LessThan: return agencyEra < value;
				case EEraCheck.LTE: return agencyEra <= value;
				case EEraCheck.Equal: return value == agencyEra;
				// Likewise GTE passes when the era is at or above value.
				case EEraCheck.GTE: return agencyEra >= value;
				case EEraCheck.GreaterThan: return agencyEra > value;
				default: return false;
			}
		}
	}
}
