/*
 * Covers mission control: picking a milestone mission and a request mission in the mission select
 * sidebar and confirming each into a plan, plus an installation's effects over a turn. The tests
 * move the viewer into mission control states, click toggles through the event system and press
 * the sidebar's confirm button, then read the agency's missions list. Request missions only appear
 * after turns pass, so the second test ends turns through EndTurnAnsweringEvents, which first
 * answers event popups that are not background events. The reward fluctuation rules on the shared
 * Data.instance are changed only for those turns and then restored.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel;
using Valrovel.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Mission control: choosing milestone and request missions, milestone challenges, installations.</summary>
public partial class GameTests
{
    [Fact]
    public void T7G_1_MissionChosenInMissionControlBecomesAPlan()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        viewer.EnterMissionSelectContext(Data.PlanetaryBody.Earth);
        Game.Pump(() => !controller.gameUI.IsProcessing);
        Assert.Same(viewer.stateMissionControlMissionSelect, controller.gameUI.state);
        // Entering mission select for Earth must also show the milestone challenge screen.
        Assert.True(controller.gameUI.GetElement<MilestoneChallengeScreen>().gameObject.activeInHierarchy);

        MissionSelectSidebarScreen select = controller.gameUI.GetElement<MissionSelectSidebarScreen>();
        // The row is found among the active toggles by template id, and Single requires exactly
        // one match.
        MissionSelectSidebarToggle row = select.GetComponentsInChildren<MissionSelectSidebarToggle>(false).Single(t => t.Mission.template.id == "Earth_Observation");
        Click(Field<Toggle>(row, "toggle"));
        MissionSidebarScreen sidebar = controller.gameUI.GetElement<MissionSidebarScreen>();
        Assert.True(sidebar.GetComponentInChildren<MissionSidebarResearchRequirements>(false) != null);

        ConfirmButton(sidebar).onClick.Invoke();
        // Waiting for the to-do section makes sure the sidebar has switched to the new plan before
        // its buttons are read.
        Game.Pump(() => controller.gameUI.state == viewer.stateMissionControlPlannedMissions && sidebar.GetComponentInChildren<MissionSidebarToDo>(false) != null);

        // Single holds because a new game starts with no missions.
        Mission planned = agency.missions.Single();
        Assert.Equal("Earth_Observation", planned.template.id);
        Assert.Equal(Mission.EState.Planning, planned.missionState);
        // The payload step can be taken; the vehicle waits for it.
        Assert.True(sidebar.GetComponentInChildren<MissionSidebarToDoPayloadButton>(false).GetComponent<Selectable>().interactable);
        // The vehicle step stays disabled until the payload step is done.
        Assert.False(sidebar.GetComponentInChildren<MissionSidebarToDoVehicleButton>(false).GetComponent<Selectable>().interactable);
    }

    [Fact]
    public void T7G_2_RequestMissionIsChosenFromTheRequestsTab()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        // Requests come in era 1 once a milestone is done (research and missions are tested elsewhere).
        // Their rewards are scaled by the reward fluctuation rule, here fixed at 1.5 for this game.
        Data.Rules rules = Data.instance.rules;
        (float rewardMin, float rewardMax) = (rules.requestMissionRewardFluctuationMin, rules.requestMissionRewardFluctuationMax);
        // With min and max equal, any draw from the range is exactly 1.5, which lets the reward
        // check below be exact.
        rules.requestMissionRewardFluctuationMin = rules.requestMissionRewardFluctuationMax = 1.5f;
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.StartEra1 }, true));
        Assert.True(controller.simulation.TryCheatMission(agency, "Artificial_Satellite", true));
        // At most 60 turns are ended, and the loop stops once the agency has at least one request
        // and an active milestone challenge.
        for (int i = 0; i < 60 && (agency.RequestMissionCount == 0 || agency.activeMilestoneChallenge == null); i++)
            EndTurnAnsweringEvents(controller);
        (rules.requestMissionRewardFluctuationMin, rules.requestMissionRewardFluctuationMax) = (rewardMin, rewardMax);
        // Regular requests are searched before joint requests, and the first one found is used.
        Data.RequestMissionData request = agency.missionRequests.Concat(agency.jointMissionRequests).First();
        Assert.Equal(1.5f, request.templateInstance.variationData.rewardFluctuation);

        viewer.EnterMissionSelectContext(request.templateInstance.template.planetaryBody);
        Game.Pump(() => !controller.gameUI.IsProcessing);
        MissionSelectSidebarScreen select = controller.gameUI.GetElement<MissionSelectSidebarScreen>();
        // The Requests tab is found by its path under the sidebar and clicked, and the test
        // expects it to select a request mission.
        Click(select.transform.Find("Tabs/Requests").GetComponent<Toggle>());
        // selectedToggle is static, so it holds whichever toggle was selected last.
        Mission chosen = MissionSelectSidebarToggle.selectedToggle.Mission;
        Assert.True(chosen.IsRequestMission);
        Assert.Equal(request.templateInstance.template.id, chosen.template.id);

        ConfirmButton(controller.gameUI.GetElement<MissionSidebarScreen>()).onClick.Invoke();
        Game.Pump(() => controller.gameUI.state == viewer.stateMissionControlPlannedMissions);

        // Last is used because the mission completed by the cheat is already in the list, and the
        // new plan comes after it.
        Mission planned = agency.missions.Last();
        Assert.True(planned.IsRequestMission);
        Assert.Equal(request.templateInstance.template.id, planned.template.id);
        Assert.Equal(request.requestMissionType.type, planned.requestMissionType.type);
        Assert.Equal(Mission.EState.Planning, planned.missionState);

        // The challenge drawn on the turns shows on the milestone challenge screen too.
        MilestoneChallengeElement challenge = controller.gameUI.GetElement<MilestoneChallengeScreen>().GetComponentInChildren<MilestoneChallengeElement>();
        // The comparison ignores case, so only the localised words have to match.
        Assert.Equal(Localisation.instance.Localise(agency.activeMilestoneChallenge.ChallengeSummaryLocalisationTag), Field<AutoLocalise>(challenge, "objectiveText").text, ignoreCase: true);
    }

    [Fact]
    public void T7G_3_InstallationMadeByItsMissionPaysEachTurn()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        Universe universe = controller.simulation.universe;
        // Its planning, launch and success are tested elsewhere.
        Assert.True(controller.simulation.TryCheatMission(agency, "Orbital_Station", true));
        Mission station = agency.missions.Single(m => m.template.id == "Orbital_Station");
        Installation installation = controller.simulation.GetInstallation(station.template.installationId);
        Assert.Equal(Mission.EState.InstallationActive, station.missionState);
        // The installation runs from the current turn for its lifetime; for example, turn 10 with
        // a lifetime of 24 ends on turn 34.
        Assert.Equal(universe.turn + installation.data.lifetime, station.InstallationEndTurn);

        viewer.EnterMissionControl(MissionControl.EState.PlannedMissions);
        MissionSidebarScreen sidebar = controller.gameUI.GetElement<MissionSidebarScreen>();
        Game.Pump(() => !controller.gameUI.IsProcessing && sidebar.GetComponentInChildren<MissionSidebarInstallation>(false) != null);
        PlannedMissionsScreenToggle entry = controller.gameUI.GetElement<PlannedMissionsScreen>().GetComponentsInChildren<PlannedMissionsScreenToggle>(false).Single();
        Assert.Equal(Localisation.instance.Localise("Installation_" + installation.LocalisationContext(agency.type)), Field<AutoLocalise>(entry, "buttonText").text, ignoreCase: true);

        // Upkeep is recorded as a negative funds income, and both incomes stop on the
        // installation's end turn.
        Assert.Contains(agency.fundsIncomes, i => i.context == station.InstallationUpkeepContext() && i.value == -installation.data.upkeep && i.endTurn == station.InstallationEndTurn);
        Assert.Contains(agency.scienceIncomes, i => i.context == station.InstallationScienceContext() && i.value == installation.data.science && i.endTurn == station.InstallationEndTurn);
        int support = agency.support;
        int turn = universe.turn;
        viewer.EndTurn();
        Game.Pump(() => universe.turn == turn + 1);
        // One ended turn is expected to add exactly the installation's support, and the mission
        // stays active.
        Assert.Equal(support + installation.data.support, agency.support);
        Assert.Equal(Mission.EState.InstallationActive, station.missionState);
    }

    static void Click(Selectable selectable)
    {
        // Only the click event is sent, with default pointer data, unlike LeftClick's full
        // down-up-click sequence.
        ExecuteEvents.Execute(selectable.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    static Button ConfirmButton(MissionSidebarScreen sidebar)
    {
        // The confirm button is a MissionSidebarLaunchButton, and the Button inside it is the one
        // pressed.
        return Field<Button>(Field<MissionSidebarLaunchButton>(sidebar, "confirmButton"), "button");
    }

    // Ends the turn as the player would: each waiting event popup is answered with its first option.
    static void EndTurnAnsweringEvents(Controller controller)
    {
        Universe universe = controller.simulation.universe;
        List<UIPopupElement> waiting = Field<List<UIPopupElement>>(controller.gameUI, "waiting");
        // At most ten popups are answered, and only while an event that is not a background event
        // is current.
        for (int i = 0; i < 10 && universe.currentEvents.Any(e => !e.@event.background); i++)
        {
            // The newest waiting event popup is answered with its first button, and the UI must go
            // idle before the next check.
            Field<EventPopupElement.ButtonTextBinding[]>(waiting.OfType<EventPopupElement>().Last(), "buttons")[0].button.onClick.Invoke();
            Game.Pump(() => !controller.gameUI.IsProcessing);
        }
        int turn = universe.turn;
        controller.clientViewer.EndTurn();
        // The turn ends only after the popups are answered, and the wait holds until the turn
        // counter has gone up by one.
        Game.Pump(() => universe.turn == turn + 1);
    }
}
