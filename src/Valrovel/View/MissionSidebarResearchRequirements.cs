/*
 * Shows the research requirement buttons for the selected mission, with a description tag and a
 * recommended-research note. AstroInitialise hands each button the controller and this screen.
 * SetMission passes the mission to every button before reading their IsRequired, IsComplete and
 * IsHidden flags, so those flags describe the new mission. The description follows a priority
 * order: a scheduled mission shows edit-plan, then a completed milestone on a non-request mission,
 * then complete or incomplete required research.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class MissionSidebarResearchRequirements : MissionSidebarScreenElement
	{
		[SerializeField]
		private AutoLocalise	descriptionText;

		[SerializeField]
		private AutoLocalise	recommendedText;

		[SerializeField]
		private MissionSidebarResearchRequirementsButton[]	requirementsButtons;

		private Mission		mission;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			foreach(MissionSidebarResearchRequirementsButton button in requirementsButtons)
			{
				button.AstroInitialise(astroController, Screen);
			}
		}

		/// <summary>
		/// A null mission hides the buttons and leaves the description as it was, like the sibling
		/// panels.
		/// </summary>
		public override void SetMission(Mission mission)
		{
			this.mission = mission;

			foreach(MissionSidebarResearchRequirementsButton button in requirementsButtons) 
			{
                // This has to come before the checks below, which read the buttons' flags.
                button.SetMission(mission, null);
			}

			if (mission == null)
				return;

			if (MissionControl.IsMissionScheduled(mission.templateInstance, mission.requestMissionContext, mission.requestMissionType))
            {
				descriptionText.tag = "MissionControl_EditPlan";
			}
			else if (agency.HasCompletedMilestone(mission.template) && !mission.IsRequestMission)
			{
				descriptionText.tag = "MissionControl_MilestoneComplete";
			}
			else if(IsRequiredResearchCompleteOrHidden())
			{
				descriptionText.tag = "MissionControl_ResearchRequirements_Required_Complete_Desc";			
			}
			else
			{		
				descriptionText.tag = "MissionControl_ResearchRequirements_Required_Incomplete_Desc";
			}

			// The note appears when any non-required button is neither complete nor hidden.
			recommendedText.gameObject.SetActive(!IsRecommendedResearchCompleteOrHidden());
		}

		private bool IsRequiredResearchCompleteOrHidden()
		{
			// All returns true on an empty set, so a mission with no required buttons counts as
			// complete.
			return requirementsButtons.Where(x => x.IsRequired).All(x => x.IsComplete || x.IsHidden);
		}

		private bool IsRecommendedResearchCompleteOrHidden()
		{
			return requirementsButtons.Where(x => !x.IsRequired).All(x => x.IsComplete || x.IsHidden);
		}
	}
}
