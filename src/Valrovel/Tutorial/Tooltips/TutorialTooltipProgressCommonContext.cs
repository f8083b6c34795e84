/*
 * Selects localisation keys and named arguments that describe an agency's progress on a mission
 * for a tooltip. TryBindData stores an AgencyProgress. The header and description switch on its
 * state and, in most states, choose between an AI key and a _Player_ key by the agency's isAI
 * flag. Arguments are passed as alternating name/value pairs, starting with "agency" and the
 * localised agency name. Later states add months remaining, a rank text or a formatted end date.
 * Unknown states give an empty key and null arguments.
 */
using System;
using System.Collections.Generic;
using static Valrovel.Data;
using Valrovel.View;

namespace Valrovel.Tutorial.Tooltips
{
	public class TutorialTooltipProgressCommonContext : TutorialTooltipCommonContext
	{
		/// <summary>
		/// Read by both getters, which expect TryBindData to have stored a progress before they
		/// run.
		/// </summary>
		[NonSerialized] private AgencyProgress progress;
		
		public override string GetHeaderTag(out bool localise, out object[] args)
		{
			args     = null;
			// args stays null for any state that sets no arguments.
			localise = true;
			
			switch (progress.state)
			{
				case EAgencyProgress.NotResearched:
					args = new object[] { "agency", progress.agency.NameLocalised };
					return progress.agency.isAI ? "Tooltip_MissionProgress_ResearchLocked_Header" : "Tooltip_MissionProgress_ResearchLocked_Player_Header";
				case EAgencyProgress.ResearchedButNotPlanning:
					args = new object[] { "agency", progress.agency.NameLocalised };
					return progress.agency.isAI ? "Tooltip_MissionProgress_NotPlanning_Header" : "Tooltip_MissionProgress_NotPlanning_Player_Header";
				case EAgencyProgress.PlanningNotScheduled:
					args = new object[] { "agency", progress.agency.NameLocalised };
					// Planning has only a _Player_ key, used whatever isAI is, but it still
					// receives the agency name.
					return "Tooltip_MissionProgress_Planning_Player_Header";
                
				case EAgencyProgress.Scheduled:
				// Both scheduled states share one key pair, so a single-phase schedule reads the
				// same as any other schedule.
				case EAgencyProgress.ScheduledSinglePhase:
					// Names and values alternate. For example, with 4 months remaining, "months"
					// is followed by "4", and "rank" is followed by ViewData's milestone rank
					// text.
					args = new object[] { "agency", progress.agency.NameLocalised, "months", progress.monthsRemaining.ToString(), "rank", ViewData.GetMilestoneRankText(progress.rank)};
					return progress.agency.isAI ? "Tooltip_MissionProgress_Scheduled_Header" : "Tooltip_MissionProgress_Scheduled_Player_Header";

				case EAgencyProgress.LaunchedInProgress:
					args = new object[] { "agency", progress.agency.NameLocalised, "months", progress.monthsRemaining.ToString(), "rank", ViewData.GetMilestoneRankText(progress.rank)};
					return progress.agency.isAI ? "Tooltip_MissionProgress_InProgress_Header" : "Tooltip_MissionProgress_InProgress_Player_Header";

				case EAgencyProgress.Complete:
					// Instead of a month count, the completion turn is passed as a date string
					// formatted by Data.instance.FormatDate.
					args = new object[] { "agency", progress.agency.NameLocalised, "date", Data.instance.FormatDate(progress.endTurn), "rank", ViewData.GetMilestoneRankText(progress.rank)};
					return progress.agency.isAI ? "Tooltip_MissionProgress_Completed_Header" : "Tooltip_MissionProgress_Completed_Player_Header";
				
				default:
					return string.Empty;
			}
		}

		public override string GetSubheaderTag()
		{
			return string.Empty;
		}

		/// <summary>
		/// Uses the same states and isAI choice as the header, with content keys in place of header
		/// keys.
		/// </summary>
		public override string GetDescriptionTag(out object[] args)
		{
			args = null;
			
			switch (progress.state)
			{
				case EAgencyProgress.NotResearched:
					args = new object[] { "agency", progress.agency.NameLocalised };
					return progress.agency.isAI ? "Tooltip_MissionProgress_ResearchLocked_Content" : "Tooltip_MissionProgress_ResearchLocked_Player_Content";
				case EAgencyProgress.ResearchedButNotPlanning:
					args = new object[] { "agency", progress.agency.NameLocalised };
					return progress.agency.isAI ? "Tooltip_MissionProgress_NotPlanning_Content" : "Tooltip_MissionProgress_NotPlanning_Player_Content";
				case EAgencyProgress.PlanningNotScheduled:
					// args stays null here, unlike the matching header, which supplies the agency
					// name.
					return "Tooltip_MissionProgress_Planning_Player_Content";
				
				case EAgencyProgress.Scheduled:
				case EAgencyProgress.ScheduledSinglePhase:
					args = new object[] { "agency", progress.agency.NameLocalised, "months", progress.monthsRemaining.ToString(), "rank", ViewData.GetMilestoneRankText(progress.rank) };
					return progress.agency.isAI ? "Tooltip_MissionProgress_Scheduled_Content" : "Tooltip_MissionProgress_Scheduled_Player_Content";
				
				case EAgencyProgress.LaunchedInProgress:
					args = new object[] { "agency", progress.agency.NameLocalised, "months", progress.monthsRemaining.ToString(), "rank", ViewData.GetMilestoneRankText(progress.rank) };
					return progress.agency.isAI ? "Tooltip_MissionProgress_InProgress_Content" : "Tooltip_MissionProgress_InProgress_Player_Content";
				
				case EAgencyProgress.Complete:
					args = new object[] { "agency", progress.agency.NameLocalised, "date", Data.instance.FormatDate(progress.endTurn), "rank", ViewData.GetMilestoneRankText(progress.rank) };
					return progress.agency.isAI ? "Tooltip_MissionProgress_Completed_Content" : "Tooltip_MissionProgress_Completed_Player_Content";
                
				default:
					// Any other state yields an empty key with null arguments.
					return string.Empty;
			}
		}

		public override IEnumerable<Type> GetRequiredTypes()
		{
			return new[] { typeof(AgencyProgress) };
		}

		public override void TryBindData(DataBinding binding)
		{
			if (binding == null)
			{
				return;
			}
			
			progress = binding.TryGetValue<AgencyProgress>();
		}
	}
}
