using System;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Validation based on the current universe turn
	/// </summary>
	[System.Serializable]
	public class TurnTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The different types of turn checks
		/// </summary>
		public enum ETurnCheck
		{
			LessThan,
			LTE,
			Equal,
			GTE,
			GreaterThan
		}

		/// <summary>
		/// The check type we want to perform
		/// </summary>
		[Tooltip( "The check type we want to perform" )]
		public ETurnCheck check;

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

			var turn = simulation.universe.turn;

			switch( check ) {
				// The current turn sits on the left, so LessThan passes for turns before value:
				// value 5 and turn 4 gives true.
				case ETurnCheck.LessThan: return turn < value;
				case ETurnCheck.LTE: return turn <= value;
				case ETurnCheck.Equal: return turn == value;
				case ETurnCheck.GTE: return turn >= value;
				case ETurnCheck.GreaterThan: return turn > value;
				default: return false;
			}
		}
	}
}
