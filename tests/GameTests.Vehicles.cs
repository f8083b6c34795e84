using System.Linq;
using Valrovel;
using Valrovel.View;
using Valrovel.View.VehicleDesigner;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Planning a mission and designing its vehicle, through the screens.</summary>
public partial class GameTests
{
    [Fact]
    public void T7H_1_MissionPlannedWithPayloadNewVehicleAndDateChargesItsCosts()
    {
        Controller controller = Game.NewGame();
        Simulation sim = controller.simulation;
        Agency agency = controller.activeClient.agency;

        VehicleDesignerScreen designer = OpenDesignerForNewMission(controller, out int payloadCharged);
        Mission mission = agency.missions.Single();
        Assert.Equal(sim.GetAgencyPayloadCost(agency, mission.Payload), payloadCharged);
        Assert.True(payloadCharged > 0);

        // A new design of booster and upper stage: no supplementary is chosen for it.
        DesignNewVehicle(designer, "Booster_Small", "Upper_Small");
        Assert.Null(designer.DesignerState.TempVehicle.supplementary);
        // A stage list reopened while it still fades out from the last pick stays shown.
        Press(Field<VehicleDesignerSelectVehicle>(designer, "vehicleSelect"), "boosterStageButton");
        Step(30);
        Assert.True(Field<CanvasGroup>(Field<VehicleDesignerPartList>(designer, "partList"), "mainCanvasGroup").gameObject.activeInHierarchy);
        Assert.True(Field<CanvasGroup>(Field<VehicleDesignerPartInfo>(designer, "partInfo"), "mainCanvasGroup").gameObject.activeInHierarchy);
        PickPart(designer, "Booster_Small");
        PressContinue(designer);

        MissionPlanScreen plan = MissionControl.MissionPlan;
        MissionPlanVehicle vehiclePanel = plan.GetComponentInChildren<MissionPlanVehicle>(true);
        // The plan takes the mission back a frame after it reopens: its vehicle panel then shows the design.
        Game.Pump(() => plan.MissionPlanState == MissionPlanScreen.EState.Vehicle && vehiclePanel.isActiveAndEnabled && vehiclePanel.infoObject.activeSelf);
        Assert.True(vehiclePanel.confirmConstructionButton.gameObject.activeSelf && vehiclePanel.confirmConstructionButton.interactable);
        mission = agency.missions.Single();
        int vehicleCost = sim.GetAgencyVehicleMissionCost(agency, mission.vehicle, mission, mission.vehicle.contractor);
        int funds = agency.funds;
        vehiclePanel.confirmConstructionButton.onClick.Invoke();
        Assert.True(vehicleCost > 0);
        Assert.Equal(funds - vehicleCost, agency.funds);

        // The launch date waits for the vehicle; the approval popup's button reopens the plan.
        EndTurnsUntil(controller, () => agency.vehicles.Any(v => v.guid == mission.vehicle.guid && v.isReady));
        MissionControl.Open(MissionControl.EState.PlannedMissions, agency.missions.Single());
        Game.Pump(() => plan.MissionPlanState == MissionPlanScreen.EState.Training);
        Field<Button>(plan.GetComponentInChildren<MissionPlanTrainingAndLaunchDateButton>(true), "button").onClick.Invoke();
        CalendarScreen calendar = controller.gameUI.GetElement<CalendarScreen>();
        Game.Pump(() => controller.gameUI.state == controller.clientViewer.stateCalendar);
        int launchTurn = sim.universe.turn + 2;
        Assert.True(calendar.TrySelectDate(launchTurn));
        Field<Button>(calendar, "confirmButton").onClick.Invoke();
        Button confirm = Field<Button>(plan.GetComponentInChildren<MissionPlanTrainingAndLaunchConfirmButton>(true), "button");
        Game.Pump(() => controller.gameUI.state == controller.clientViewer.stateMissionControlPlannedMissions && confirm.interactable);
        confirm.onClick.Invoke();

        mission = agency.missions.Single();
        Assert.True(mission.isScheduled);
        Assert.Equal(launchTurn, mission.launchTurn);
        Assert.Equal("Booster_Small", mission.vehicle.booster.id);
        Assert.Equal("Upper_Small", mission.vehicle.upper.id);
        Assert.True(mission.Payload.IsReady);

        // A crewed mission planned before its capsule is researched: its payload screen offers no
        // payload, and its stats view still opens.
        controller.clientViewer.EnterMissionSelectContext(Data.PlanetaryBody.Earth);
        Game.Pump(() => !controller.gameUI.IsProcessing);
        Click(Field<Toggle>(controller.gameUI.GetElement<MissionSelectSidebarScreen>().GetComponentsInChildren<MissionSelectSidebarToggle>(false).Single(t => t.Mission.template.id == "Crewed_Orbit"), "toggle"));
        ConfirmButton(controller.gameUI.GetElement<MissionSidebarScreen>()).onClick.Invoke();
        Game.Pump(() => plan.MissionPlanState == MissionPlanScreen.EState.Payload);
        plan.GetComponentInChildren<MissionPlanPayload>(true).buildEditButton.onClick.Invoke();
        PayloadSelectScreen payloadScreen = controller.gameUI.GetElement<PayloadSelectScreen>();
        // The next-payload key has nothing to step to, in either view.
        Call(payloadScreen, "NextPayload");
        Field<Button>(payloadScreen, "showStatsButton").onClick.Invoke();
        Assert.Equal(PayloadSelectScreen.EView.Advanced, payloadScreen.View);
        Call(payloadScreen, "NextPayload");
    }

    [Fact]
    public void T7H_2_DesignWithAContractorIsSavedAndDeletedInTheDesigner()
    {
        Controller controller = Game.NewGame();
        Agency agency = controller.activeClient.agency;
        // Private contractors come with research (research is tested elsewhere): the cheat completes it.
        Assert.True(controller.activeClient.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.CompleteAllResearch }, true));
        VehicleDesignerScreen designer = OpenDesignerForNewMission(controller, out _);
        VehicleDesignerSelectVehicle select = Field<VehicleDesignerSelectVehicle>(designer, "vehicleSelect");
        DesignNewVehicle(designer, "Booster_Small", "Upper_Small");

        // The contractor's cost cut shows in the design's cost.
        TextSetter cost = Field<TextSetter>(Field<VehicleDesignerVehicleStats>(designer, "vehicleStats"), "cost");
        string stateContractorCost = cost.text;
        Assert.True(Field<VehicleDesignerButtonCategory>(select, "contractorButton").gameObject.activeSelf);
        Press(select, "contractorButton");
        Step(2);
        designer.GetComponentsInChildren<ContractorListItem>(false).Single(i => i.Data.id == "Contractor_Aerospace").GetComponentInChildren<Toggle>(true).isOn = true;
        Field<Button>(Field<VehicleDesignerContractorUpgradeInfo>(designer, "contractorUpgradeInfo"), "selectButton").onClick.Invoke();
        Data.Contractor aerospace = designer.DesignerState.TempVehicle.contractor;
        Assert.Equal("Contractor_Aerospace", aerospace.id);
        Assert.NotEqual(stateContractorCost, cost.text);
        Assert.Equal(Data.instance.FormatCost(designer.DesignerState.GetVehicleCost(out _)), cost.text);

        // Saving and deleting confirm through popups that the designer opens at once, closing the
        // ownership popup; the test calls what their buttons call.
        designer.SaveDesign(designer.DesignerState.TempVehicle);
        Data.VehicleDesign saved = agency.vehicleDesigns.Single(d => d.contractor?.id == aerospace.id);
        Assert.Equal(("Booster_Small", "Upper_Small"), (saved.booster.id, saved.upper.id));

        // The design is listed by the designer's Load, and deleted from there.
        Field<Button>(select, "loadDesignButton").onClick.Invoke();
        VehicleDesignerLoadSaveItem item = designer.GetComponentsInChildren<VehicleDesignerLoadSaveItem>(false).Single(i => i.Vehicle?.guid == saved.guid);
        item.Select();
        designer.DeleteDesign(VehicleDesignerLoadSaveItem.Selected.Vehicle);
        Assert.DoesNotContain(designer.DesignerState.Designs, d => d.guid == saved.guid);
        Assert.DoesNotContain(agency.vehicleDesigns, d => d.guid == saved.guid);
    }

    /// <summary>
    /// A new game's first mission, chosen in mission select with the sidebar's plan button (the
    /// plan screen shows the chosen mission first, so it keeps nothing from an earlier game), its
    /// payload designed and built, then its vehicle step's edit button: the designer.
    /// </summary>
    static VehicleDesignerScreen OpenDesignerForNewMission(Controller controller, out int payloadCharged)
    {
        Agency agency = controller.activeClient.agency;
        controller.clientViewer.EnterMissionSelectContext(Data.PlanetaryBody.Earth);
        Game.Pump(() => !controller.gameUI.IsProcessing);
        MissionSelectSidebarScreen select = controller.gameUI.GetElement<MissionSelectSidebarScreen>();
        Click(Field<Toggle>(select.GetComponentsInChildren<MissionSelectSidebarToggle>(false).Single(t => t.Mission.template.id == "Artificial_Satellite"), "toggle"));
        ConfirmButton(controller.gameUI.GetElement<MissionSidebarScreen>()).onClick.Invoke();
        MissionPlanScreen plan = MissionControl.MissionPlan;
        Game.Pump(() => plan.MissionPlanState == MissionPlanScreen.EState.Payload);

        MissionPlanPayload payloadPanel = plan.GetComponentInChildren<MissionPlanPayload>(true);
        payloadPanel.buildEditButton.onClick.Invoke();
        Field<Button>(controller.gameUI.GetElement<PayloadSelectScreen>(), "continueButton").onClick.Invoke();
        Game.Pump(() => plan.MissionPlanState == MissionPlanScreen.EState.Payload && controller.gameUI.state == controller.clientViewer.stateMissionControlPlannedMissions && payloadPanel.infoObject.activeSelf);
        int funds = agency.funds;
        payloadPanel.confirmConstructionButton.onClick.Invoke();
        payloadCharged = funds - agency.funds;

        // The payload is built over a turn; the approval popup's button reopens the plan.
        EndTurnsUntil(controller, () => agency.payloads.Any(p => p.IsReady));
        MissionControl.Open(MissionControl.EState.PlannedMissions, agency.missions.Single());
        Game.Pump(() => plan.MissionPlanState == MissionPlanScreen.EState.Vehicle);
        plan.GetComponentInChildren<MissionPlanVehicle>(true).buildEditButton.onClick.Invoke();
        VehicleDesignerScreen designer = controller.gameUI.GetElement<VehicleDesignerScreen>();
        Game.Pump(() => designer.isActiveAndEnabled && designer.SelectingVehicle);
        return designer;
    }

    static void EndTurnsUntil(Controller controller, System.Func<bool> done)
    {
        for (int i = 0; i < 12 && !done(); i++)
        {
            int turn = controller.simulation.universe.turn;
            controller.clientViewer.EndTurn();
            Game.Pump(() => controller.simulation.universe.turn == turn + 1);
        }
        Assert.True(done());
    }

    /// <summary>The select panel's New Design, then each stage's button, list entry and Select.</summary>
    static void DesignNewVehicle(VehicleDesignerScreen designer, string booster, string upper)
    {
        VehicleDesignerSelectVehicle select = Field<VehicleDesignerSelectVehicle>(designer, "vehicleSelect");
        Press(select, "buildNewButton");
        Press(select, "boosterStageButton");
        PickPart(designer, booster);
        Press(select, "upperStageButton");
        PickPart(designer, upper);
    }

    static void PickPart(VehicleDesignerScreen designer, string id)
    {
        // The list selects its current entry one frame after it opens.
        Step(2);
        VehicleDesignerPartListItem item = designer.GetComponentsInChildren<VehicleDesignerPartListItem>(false).First(x => x.Part.id == id);
        Field<Toggle>(item, "toggle").isOn = true;
        Field<Button>(Field<VehicleDesignerPartInfo>(designer, "partInfo"), "selectButton").onClick.Invoke();
    }

    static void PressContinue(VehicleDesignerScreen designer)
    {
        VehicleDesignerContinueButton button = Field<VehicleDesignerContinueButton>(designer, "continueButton");
        Assert.True(button.IsEnabled());
        Field<Button>(button, "button").onClick.Invoke();
    }

    static void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
            Engine.Step();
    }

    static void Press(object owner, string category)
    {
        Field<Button>(Field<VehicleDesignerButtonCategory>(owner, category), "button").onClick.Invoke();
    }
}
