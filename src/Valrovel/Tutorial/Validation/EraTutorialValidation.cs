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
				// The configured value sits on the left, so LessThan passes when the agency era is
				// above value: value 2 and era 3 gives true.
				case EEraCheck.LessThan: return value < agencyEra;
				case EEraCheck.LTE: return value <= agencyEra;
				case EEraCheck.Equal: return value == agencyEra;
				// Likewise GTE passes when the era is at or below value.
				case EEraCheck.GTE: return value >= agencyEra;
				case EEraCheck.GreaterThan: return value > agencyEra;
				default: return false;
			}
		}
	}
}
