using System;
using UnityEngine;

using static Valrovel.Data;

namespace Valrovel.Tutorial.Validation
{
	/// <summary>
	/// Handles validation related to ResearchData
	/// </summary>
	[System.Serializable]
	public class ResearchTutorialValidation : BaseTutorialValidation
	{
		/// <summary>
		/// The different types of research related checks
		/// </summary>
		public enum EResearchCheck
		{
			Completed,
			Incomplete,
			InProgress,
			NotInProgressOrCompleted,
			NoResearchSet,
			ResearchSet
		}

		/// <summary>
		/// The check type we want to perform
		/// </summary>
		[Tooltip( "The check type we want to perform" )]
		public EResearchCheck check;

		/// <summary>
		/// The id we MAY want to check for the research. Used in every check type but NoResearchSet
		/// </summary>
		[Tooltip( "The id we MAY want to check for the research. Used in every check type but NoResearchSet" )]
		public string id = string.Empty;

		/// <summary>
		/// Whether the given agency passes the validation check
		/// </summary>
		public override bool IsValid( Agency agency, View.Simulation simulation, Mission mission ) {
			if( agency == null || simulation == null ) return false;

			switch( check ) {
				// Research ids are matched by the agency's own lookup here, while the in-progress
				// checks below ignore case.
				case EResearchCheck.Completed: return agency.HasCompletedResearch( id );
				case EResearchCheck.Incomplete: return !agency.HasCompletedResearch( id );
				case EResearchCheck.InProgress: {
						return agency.activeResearch != null && string.Equals( agency.activeResearch.id, this.id, StringComparison.OrdinalIgnoreCase );
					}
				case EResearchCheck.NotInProgressOrCompleted: {
						var isCompleted = agency.HasCompletedResearch( this.id );
						// The active research counts as in progress only when its id equals the
						// configured one, ignoring case.
						var isInProgress = agency.activeResearch != null && string.Equals( agency.activeResearch.id, this.id, StringComparison.OrdinalIgnoreCase );
						// Passes only when the research is neither finished nor currently active,
						// so it fails while it is being researched.
						return !isCompleted && !isInProgress;
					}
				// These two checks ignore id and look only at whether any research is active.
				case EResearchCheck.NoResearchSet: return agency.activeResearch == null;
				case EResearchCheck.ResearchSet: return agency.activeResearch != null;
				default: return false;
			}
		}
	}
}
