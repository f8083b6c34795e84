/*
 * Decides whether a tutorial condition holds during mission gameplay by reading the live mission
 * gameplay screen instead of simulation data. IsValid returns false unless an agency, a
 * simulation, a controller client viewer and an active gameplay screen all exist. It then either
 * scans the screen's resources bar through HasResource or reads the mission simulation's basic
 * objective flag.
 */
using System;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Validation related to mission gameplay
	/// </summary>
	[System.Serializable]
	public class MissionGameplayValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The different types of gameplay checks we want to perform
		/// </summary>
		public enum EGameplayCheck
		{
			HasCrew,
			HasHeat,
			HasDrift,
			HasThrust,
			HasRadiation,
			BasicObjectiveMet
		}

		/// <summary>
		/// The check type we want to perform
		/// </summary>
		[Tooltip( "The check type we want to perform" )]
		public EGameplayCheck check;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( agency == null || simulation == null ) return false;

			// The controller instance may be absent, so the viewer stays null and the check fails
			// instead of dereferencing it.
			View.ClientViewer clientViewer = null;
			if( View.Controller.Instance != null ) {
				clientViewer = View.Controller.Instance.clientViewer;
			}

			if( clientViewer == null ) return false;

			var elem = View.ClientViewer.GetViewElement<View.MissionGameplayScreen>();
			// A screen whose root is inactive counts as not shown, even though the element exists.
			if( elem == null || (!elem.root.activeSelf) ) return false;

			switch( check ) {
				// The names are matched case-insensitively, so an active resource listed as "crew"
				// also passes.
				case EGameplayCheck.HasCrew: return HasResource( elem.ResourcesBar, "Crew" );
				case EGameplayCheck.HasHeat: return HasResource( elem.ResourcesBar, "Heat" );
				case EGameplayCheck.HasDrift: return HasResource( elem.ResourcesBar, "Drift" );
				case EGameplayCheck.HasThrust: return HasResource( elem.ResourcesBar, "Thrust" );
				case EGameplayCheck.HasRadiation: return HasResource( elem.ResourcesBar, "Radiation" );
				case EGameplayCheck.BasicObjectiveMet: return elem.MissionSim.basicObjectiveMet;
				default: return false;
			}
		}

		/// <summary>
		/// Does a linear scan that stops at the first match; a null bar or an empty name gives
		/// false.
		/// </summary>
		private bool HasResource( View.Elements.MissionGameplay.MissionGameplayResourcesBar resources, string resource ) {
			if( resources == null || string.IsNullOrEmpty( resource ) ) return false;

			var hasResource = false;

			foreach( string res in resources.ActiveResources ) {
				if( string.Equals( res, resource, StringComparison.OrdinalIgnoreCase ) ) {
					hasResource = true;
					break;
				}
			}

			return hasResource;
		}
	}
}
