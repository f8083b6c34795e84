using System;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles validation the ResearchView is section we expect it to be
	/// </summary>
	[System.Serializable]
	public class ResearchScreenTreeValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The tech tree this is valid for
		/// </summary>
		[Tooltip( "The tech tree this is valid for" )]
		public TechTrees.TechTree.Type tree;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			// Needs a live controller and viewer before the screen lookup; agency and simulation
			// are not used.
			if( View.Controller.Instance == null || View.Controller.Instance.clientViewer == null ) return false;

			var research = View.ClientViewer.GetViewElement<View.ResearchTreeScreen>();
			if( research == null ) return false;

			// Compares against the last viewed tree, which is what the screen records rather than
			// necessarily what is on screen now.
			return research.LastViewedTree == this.tree;
		}
	}
}
