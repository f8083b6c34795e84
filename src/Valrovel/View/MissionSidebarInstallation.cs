/*
 * Shows the chain of milestones that builds an installation mission's installation. The element
 * hides itself when there is no simulation or mission, when the mission is not an installation
 * mission, or when no installation in gamedata has the template's installationId. Otherwise it
 * names the installation in the description and rebuilds one pooled stage per milestone
 * dependency, in array order.
 */
using UnityEngine;

namespace Valrovel.View
{
    using static Valrovel.Data;

	public class MissionSidebarInstallation : MissionSidebarScreenElement
	{
		[SerializeField] private AutoLocalise description;
		[SerializeField] private MissionSidebarInstallationStage stageTemplate;
		private SimplePooler<MissionSidebarInstallationStage> stagePooler;

        public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			stagePooler = new SimplePooler<MissionSidebarInstallationStage>(stageTemplate, stageTemplate.transform.parent, 0);
		}

		public override void SetMission(Mission mission)
		{
			bool isVisible = true;
			if (simulation == null || mission == null || (!mission.template.IsInstallationMission))
				isVisible = false;

			gameObject.SetActive(isVisible);
			if (!isVisible)
				return;

			Installation installation = System.Array.Find(simulation.gamedata.installations, delegate (Installation i)
			{
				return i.id == mission.template.installationId;
			});

			if (installation == null)
			{
				gameObject.SetActive(false);
				return;
			}

			string localisedInstallationName = Localisation.instance.Localise("Installation_" + installation.LocalisationContext(mission.agency.type));
			description.variables.Set("station", localisedInstallationName);
			stagePooler.FreeAll();
			// Stage indices are 1-based: with three dependencies the stages get 1, 2 and 3, and
			// only the third has isLast set. Completion is checked for agency, while the name is
			// localised for mission.agency's type.
			int stageIndex = 0;
			foreach (string milestone in installation.milestoneDependencies)
			{
				stageIndex++;
				MissionSidebarInstallationStage stage = stagePooler.Get();
				string milestoneName = Localisation.instance.Localise("Name_" + milestone);
				bool isComplete = simulation.HasAgencyCompletedMilestone(agency, milestone);
				bool isSelected = milestone == mission.template.id;
				bool isLast = stageIndex == installation.milestoneDependencies.Length;
				stage.Setup(milestoneName, isComplete, stageIndex, isSelected, isLast);
			}
		}
	}
}
