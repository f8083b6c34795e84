using System;
using UnityEngine;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Validation that an id has been set to a game stat
	/// </summary>
	[System.Serializable]
	public class GameStatsTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The id we want to check in game stats
		/// </summary>
		[Tooltip( "The id we want to check in game stats" )]
		public string id = string.Empty;

		/// <summary>
		/// Set this to true if want to check if the key has been set, set it to false if we want to ensure that hasn't
		/// </summary>
		[Tooltip( "Set this to true if want to check if the key has been set, set it to false if we want to ensure that hasn't" )]
		public bool hasKey = true;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			// An empty id disables the check, so it passes whatever hasKey is set to.
			if( string.IsNullOrEmpty( id ) ) return true;

			// Entries are looked up in the "TutorialPopup" category; the result passes when
			// presence matches hasKey, so hasKey false passes only while the entry is absent.
			return GameStats.HasEntry( "TutorialPopup", id ) == hasKey;
		}
	}
}
