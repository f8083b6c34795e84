/*
 * Sidebar research entry that is always Active and hands its work to a nested
 * research-requirements button, which reopens planned missions for the mission.
 */
namespace Valrovel.View
{
	public class MissionSidebarToDoResearchButton : MissionSidebarToDoButton
	{		
		public MissionSidebarResearchRequirementsButton vehicleResearchButton;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);
			// The nested button needs both the controller and this entry's Screen.
			vehicleResearchButton.AstroInitialise(astroController, Screen);
		}

		public override EState GetState(Mission mission)
		{
			return EState.Active;
		}

		public override void OnSetState(Mission mission, EState state)
		{
			vehicleResearchButton.SetMission(mission, () =>
			{
				MissionControl.Open(MissionControl.EState.PlannedMissions, mission);
			});
		}

		/// <summary>
		/// Clicks on the entry itself do nothing; the nested button handles interaction.
		/// </summary>
		public override void OnClick(Mission mission)
		{
		}
	}
}
