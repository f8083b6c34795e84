/*
 * Drives crew hiring, renaming and dismissal, mission training, the resources screen and the
 * funding review popup through their Unity UI elements, then checks the agency model after each
 * step. Each test starts a game with Game.NewGame and moves the client viewer into a UI state.
 * Game.Pump then waits until the game UI reports that state and has finished processing, and only
 * then are screen elements read through Field. Preconditions are set by sending net messages
 * straight to the client: BuildAstronautTraining researches and builds the training buildings, and
 * PlanCrewedMission makes a crewed mission ready for training. LeftClick imitates a pointer click,
 * and QueuedPopup reads the popups the game UI holds in its waiting list.
 */
using System.Linq;
using Valrovel;
using Valrovel.View;
using Valrovel.Model.ConstructionTraits;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Crew, training and the agency's resources, through their screens.</summary>
public partial class GameTests
{
    [Fact]
    public void T7F_CrewScreenHiresRenamesAndDismissesRecruits()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        BuildAstronautTraining(controller);
        // Pick below indexes into the list's name buttons, so the test needs at least two recruits
        // to choose from; this assertion pins the pool at three.
        Assert.Equal(3, agency.astronautRecruitPool.Count);

        viewer.EnterCrewContext();
        // Pump waits for both the crew state and an idle UI, so that the screen's list and info
        // panel exist before they are looked up.
        Game.Pump(() => controller.gameUI.state == viewer.stateCrew && !controller.gameUI.IsProcessing);
        CrewScreen screen = controller.gameUI.GetElement<CrewScreen>();
        CrewPanelMemberList list = Field<CrewPanelMemberList>(screen, "crewList");
        TextSetter cardName = Field<TextSetter>(Field<CrewMemberInfoPanel>(screen, "crewInfo"), "crewMemberName");

        CrewMember Pick(int index)
        {
            // Sorting by guid gives stable indexes whatever the child order in the hierarchy. The
            // index counts only the buttons of the tab currently shown, so after a hire the
            // remaining recruits shift down by one.
            CrewMemberNameButton name = list.GetComponentsInChildren<CrewMemberNameButton>().OrderBy(b => b.Crew.guid).ElementAt(index);
            // Clicking the name selects the member, and the two assertions check that the list and
            // the info card both follow the selection.
            LeftClick(name.gameObject);
            Assert.Same(name.Crew, list.SelectedCrewMember);
            Assert.Equal(name.Crew.Name, cardName.text);
            return name.Crew;
        }

        // Two recruits hired: each is picked from the list and the hire button pressed.
        int funds = agency.funds;
        // Pick(1) and then Pick(0) hire the recruits in an order different from their guid order,
        // and the assertion expects agency.astronauts to keep hire order.
        CrewMember first = Pick(1);
        Field<Button>(screen, "hireButton").onClick.Invoke();
        CrewMember second = Pick(0);
        Field<Button>(screen, "hireButton").onClick.Invoke();
        Assert.Equal(new[] { first.guid, second.guid }, agency.astronauts.Select(a => a.guid));
        // Each hire is charged separately. For example, 1000 funds with hire costs of 100 and 150
        // leaves 750.
        Assert.Equal(funds - first.hireCost - second.hireCost, agency.funds);

        // One renamed through the rename popup.
        Field<Toggle>(list, "manageCrewTab").isOn = true;
        // With the manage tab on, the list shows only the two hired astronauts, and index 0 is the
        // one whose guid sorts first.
        CrewMember renamed = Pick(0);
        Field<Button>(screen, "renameButton").onClick.Invoke();
        GenericPopupElement popup = QueuedPopup<GenericPopupElement>(controller);
        Field<TMP_InputField>(popup, "inputField").text = "Ada Rookie";
        // The text is typed before the second popup button is pressed. That button applies it, and
        // both the model and the info card must show the new name.
        Field<Button[]>(popup, "buttons")[1].onClick.Invoke();
        Assert.Equal("Ada Rookie", renamed.Name);
        Assert.Equal("Ada Rookie", cardName.text);

        // The other dismissed through the dismiss popup.
        CrewMember dismissed = Pick(1);
        Field<Button>(screen, "dismissButton").onClick.Invoke();
        // The dismiss popup is answered with its second button too. Afterwards only the renamed
        // astronaut stays hired, the dismissed one is marked Fired, and the manage list holds a
        // single name.
        Field<Button[]>(QueuedPopup<GenericPopupElement>(controller), "buttons")[1].onClick.Invoke();
        Assert.Equal(new[] { renamed.guid }, agency.astronauts.Select(a => a.guid));
        Assert.Equal(CrewMember.State.Fired, dismissed.state);
        Assert.Single(list.GetComponentsInChildren<CrewMemberNameButton>());
    }

    [Fact]
    public void T7F_TrainingChosenForACrewedMissionRaisesItsReliability()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Simulation simulation = controller.simulation;
        Agency agency = viewer.client.agency;
        // The centrifuge is built next to the base training building because it is what makes a
        // training available to this mission.
        BuildAstronautTraining(controller, "Building_AstronautTraining_Centrifuge");
        Mission mission = PlanCrewedMission(controller);

        // The plan's training button opens the training screen.
        MissionControl.Open(MissionControl.EState.PlannedMissions, mission, MissionPlanScreen.EState.Training);
        MissionPlanScreen plan = controller.gameUI.GetElement<MissionPlanScreen>();
        // The plan screen can still hold a previous mission, so the wait also compares its mission
        // field's guid with this mission's guid.
        Game.Pump(() => controller.gameUI.state == viewer.stateMissionControlPlannedMissions && Field<Mission>(plan, "mission")?.guid == mission.guid);
        MissionPlanTrainingAndLaunchTrainingButton open = plan.GetComponentInChildren<MissionPlanTrainingAndLaunchTrainingButton>(true);
        Button openButton = Field<Button>(open, "button");
        Assert.True(openButton.interactable);
        openButton.onClick.Invoke();
        Game.Pump(() => controller.gameUI.state == viewer.stateMissionTraining && !controller.gameUI.IsProcessing);

        // The one training the centrifuge unlocks is offered, selected and confirmed.
        MissionTrainingScreen screen = controller.gameUI.GetElement<MissionTrainingScreen>();
        // Assert.Single requires that exactly one training toggle is shown, and it returns that
        // toggle.
        MissionTrainingScreenToggle offered = Assert.Single(screen.GetComponentsInChildren<MissionTrainingScreenToggle>());
        Assert.Equal(Data.MissionTraining.EType.LaunchReliability, offered.MissionTraining.type);
        Button confirm = Field<Button>(screen, "confirmButton");
        // The confirm button is checked only once Pump sees the offered toggle switched on.
        Game.Pump(() => Field<Toggle>(offered, "toggle").isOn);
        Assert.True(confirm.interactable);
        // Reliability reads the mission's fields again on every call. The values before and after
        // confirming therefore differ only in mission.missionTraining.
        float Reliability() => simulation.GetAgencyVehicleReliability(agency, mission.vehicle, mission.launchRecommendation, mission.vehicle.contractor, mission.requestMissionType, mission.astronauts.ToArray(), mission.mutatorEffects, mission.Payload, mission.missionTraining);
        float untrained = Reliability();
        confirm.onClick.Invoke();

        Assert.Equal(Data.MissionTraining.EType.LaunchReliability, mission.missionTraining.type);
        Assert.True(Reliability() > untrained);

        // The mission's crew screen: its astronaut unassigned, a recruit hired, then Back leaves the astronaut as it was.
        CrewMember assigned = agency.astronauts.Single(a => a.guid == mission.astronauts[0].guid);
        // The state is saved so that the check after Back can compare against it.
        CrewMember.State before = assigned.state;
        viewer.EnterCrewContext(mission);
        Game.Pump(() => controller.gameUI.state == viewer.stateCrew && !controller.gameUI.IsProcessing);
        CrewScreen crew = controller.gameUI.GetElement<CrewScreen>();
        CrewPanelMemberList list = Field<CrewPanelMemberList>(crew, "crewList");
        GameObject NameOf(CrewMember member) => list.GetComponentsInChildren<CrewMemberNameButton>().Single(b => b.Crew.guid == member.guid).gameObject;
        LeftClick(NameOf(assigned));
        // The assign/unassign button takes the selected astronaut off the mission, and the
        // assertion requires that it is Available at once.
        Field<Button>(crew, "assignUnassignButton").onClick.Invoke();
        Assert.Equal(CrewMember.State.Available, assigned.state);
        Field<Toggle>(list, "hireCrewTab").isOn = true;
        // Only a recruit with isEmployable set is clicked, so that the hire button has someone it
        // can hire.
        LeftClick(NameOf(agency.astronautRecruitPool.First(a => a.isEmployable)));
        Field<Button>(crew, "hireButton").onClick.Invoke();
        ((IFooterData)crew).BackAction()();
        // After Back, the astronaut must still be on the mission and in its earlier state, so the
        // unassignment made on this screen is not kept.
        Assert.Contains(mission.astronauts, a => a.guid == assigned.guid);
        Assert.Equal(before, assigned.state);

        // Built, the vehicle carries a trait; one for crews of different tiers adds nothing for two
        // astronauts of one tier (this agency's recruits are all tier 0).
        Assert.True(viewer.client.Send(new NetMessages.MissionVehicleBuildOrModify { agency = agency, missionGuid = mission.guid, vehicleDesign = mission.vehicle, immediate = true, isFree = true }, true));
        CrewMember[] oneTier = { assigned, agency.astronautRecruitPool[0] };
        // Both members of the pair must have equal Trait.Level for the effect under test not to
        // apply.
        Assert.Equal(oneTier[0].Trait.Level, oneTier[1].Trait.Level);
        // Crewed passes the fixed pair oneTier instead of the mission's own astronauts, so the
        // crew stays the same across both readings.
        float Crewed() => simulation.GetAgencyVehicleReliability(agency, mission.vehicle, mission.launchRecommendation, mission.vehicle.contractor, mission.requestMissionType, oneTier, mission.mutatorEffects, mission.Payload, mission.missionTraining);
        float withoutEffect = Crewed();
        ConstructionTrait trait = mission.vehicle.ConstructionTrait;
        // A new ConstructionTrait is built from the old one's fields with one extra positive
        // CrewTiersDifferent effect of 50. Append and ToArray make a new array, so the old trait's
        // effects array is left as it was.
        mission.vehicle.ConstructionTrait = new ConstructionTrait(trait.Id, trait.Type, trait.Era, trait.Turn, trait.Weighting, trait.Effects.Append(new ConstructionTraitEffect(ConstructionTraitEffect.EType.CrewTiersDifferent, ConstructionTraitEffect.EPolarity.Positive, 50)).ToArray());
        // Equal reliability means the added effect contributes nothing for two astronauts of one
        // level.
        Assert.Equal(withoutEffect, Crewed());
    }

    /// <summary>A left click on a UI object, as the event system sends it.</summary>
    static void LeftClick(GameObject target)
    {
        // Down, up and click are sent in that order, as a real left click produces them, so
        // handlers listening on any of the three run.
        PointerEventData click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 };
        ExecuteEvents.Execute(target, click, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(target, click, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(target, click, ExecuteEvents.pointerClickHandler);
    }

    [Fact]
    public void T7F_ResourcesScreenShowsTheAgencysIncomeAndExpenses()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Simulation simulation = controller.simulation;
        Agency agency = viewer.client.agency;

        // The HUD's resources button opens the resources screen on its finances tab.
        Button overview = Field<Button>(controller.gameUI.GetElement<HUDResourceElement>(), "overviewButton");
        Assert.True(overview.interactable);
        overview.onClick.Invoke();
        // The screen is looked up only after the resources state is reached and the UI is idle.
        Game.Pump(() => controller.gameUI.state == viewer.stateResources && !controller.gameUI.IsProcessing);
        ResourcesScreen screen = controller.gameUI.GetElement<ResourcesScreen>();
        ResourcesScreenFinances finances = screen.GetComponentInChildren<ResourcesScreenFinances>();

        // Upkeep must be positive, or the expense line and the gross income would not differ from
        // zero and from net.
        int expenses = simulation.GetAgencyUpkeepCosts(agency);
        int net = simulation.GetAgencyIncomeFunds(agency);
        Assert.True(expenses > 0);
        // Gross is net plus upkeep. For example, net 200 and upkeep 50 give "+250K", "-50K" and
        // "+200K". N0 adds group separators in the current culture.
        Assert.Equal($"+{net + expenses:N0}K <sprite name=\"FundsSmall\">", Field<TextSetter>(finances, "grossMonthlyIncome").text);
        Assert.Equal($"-{expenses:N0}K <sprite name=\"FundsSmall\">", Field<TextSetter>(finances, "totalMonthlyExpenses").text);
        Assert.Equal($"+{net:N0}K <sprite name=\"FundsSmall\">", Field<TextSetter>(finances, "netMonthlyIncome").text);

        // The science tab charts the months ahead from this one.
        Field<ResourcesScreen.TabViewBinding[]>(screen, "bindings")[2].Tab.isOn = true;
        // The third binding is taken to be the science tab, and its selected date must be the
        // current turn formatted by Data.instance.FormatDate.
        ResourcesScreenScience science = screen.GetComponentInChildren<ResourcesScreenScience>();
        Assert.Equal(Data.instance.FormatDate(simulation.universe.turn), Field<TextSetter>(science, "selectedDate").text);
    }

    [Fact]
    public void T7F_FundingReviewPopupShowsTheAgencysTier()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Universe universe = controller.simulation.universe;
        Agency agency = viewer.client.agency;

        // The review comes after a year of turns; its popup waits behind the ownership popup.
        do
        {
            // The do-while ends at least one turn, so a counter already at 0 on a new game does
            // not end the loop at once. The loop stops when the counter wraps back to 0, that is,
            // on the turn a review took place.
            int turn = universe.turn;
            viewer.EndTurn();
            Game.Pump(() => universe.turn == turn + 1);
        } while (agency.turnsSinceLastFundingReview != 0);
        FundingPopupElement popup = null;
        // The popup is assigned inside the Pump condition, so the loop stops as soon as
        // QueuedPopup stops returning null.
        Game.Pump(() => (popup = QueuedPopup<FundingPopupElement>(controller)) != null);

        TextSetter tier = Field<TextSetter>(popup, "currentTierValue");
        // The tier text must belong to this popup's own hierarchy, not to some other element.
        Assert.True(tier.transform.IsChildOf(popup.transform));
        Assert.Equal(controller.simulation.GetAgencyFundingTier(agency).tier.ToString(), tier.text);
    }

    // A crewed mission planned up to its training (planning is tested on its own): payload and vehicle
    // built, a hired astronaut assigned and a launch some months away.
    static Mission PlanCrewedMission(Controller controller)
    {
        Client client = controller.clientViewer.client;
        Simulation simulation = controller.simulation;
        Agency agency = client.agency;
        // The first recruit is hired by copying each of its fields into the CrewHire message.
        CrewMember recruit = agency.astronautRecruitPool[0];
        Assert.True(client.Send(new NetMessages.CrewHire { agency = agency, guid = recruit.guid, firstName = recruit.firstName, lastName = recruit.lastName, type = recruit.type, birthDate = recruit.birthDate, retirementDate = recruit.retirementDate, monthlySalary = recruit.monthlySalary, hireCost = recruit.hireCost, trait = recruit.traitId }, true));

        // The first template with a minimum crew above zero is used, so the mission takes
        // astronauts.
        Mission planned = new Mission { agency = agency, guid = System.Guid.NewGuid().ToString(), templateInstance = new Data.MissionTemplateInstance(simulation.gamedata.missionTemplates.First(t => t.minCrew > 0)) };
        Assert.True(client.Send(new NetMessages.MissionCreate { agency = agency, missionGuid = planned.guid, templateInstance = planned.templateInstance }, true));
        // The agency's own Mission object is fetched after creation; planned is only the local
        // object used to build the message.
        Mission mission = agency.missions.Single(m => m.guid == planned.guid);
        // The template's default payload is copied before it is sent.
        Assert.True(client.Send(new NetMessages.MissionPayloadBuildOrModify { agency = agency, missionGuid = mission.guid, payload = mission.template.GetDefaultPayload(agency, agency.marsReadinessCurrent).Copy(), immediate = true, isFree = true, planState = Mission.EPlanState.Editing }, true));
        Assert.True(simulation.TryGetSuitableVehicleDesignsForMission(agency, mission, out var designs, false, false, true));
        Assert.True(client.Send(new NetMessages.MissionVehicleBuildOrModify { agency = agency, missionGuid = mission.guid, vehicleDesign = designs[0], immediate = true, isFree = true, planState = Mission.EPlanState.Editing }, true));
        // The launch is set six turns after the current one with the hired recruit aboard, which
        // leaves time to train.
        Assert.True(client.Send(new NetMessages.MissionScheduleOrReschedule { agency = agency, missionGuid = mission.guid, astronauts = new[] { recruit.guid }, launchTurn = agency.universe.turn + 6, launchRecommendation = Data.LaunchRecommendation.Optimal, planState = Mission.EPlanState.Editing }, true));
        return mission;
    }

    // The astronaut training building, researched (by cheat) and built, then finished.
    static void BuildAstronautTraining(Controller controller, params string[] more)
    {
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        // The research cheat comes first, so that every blueprint below can be placed.
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.CompleteAllResearch }, true));
        // Prepend makes the base training building go first, followed by any extra blueprints in
        // the given order.
        foreach (string blueprint in more.Prepend("Building_AstronautTraining"))
        {
            // The building is placed on the first layout cell where IsBuildingValid accepts it. If
            // no cell is valid, First throws.
            Data.Building building = agency.baseLayout.cells
                .Select(c => new Data.Building { blueprintId = blueprint, position = c.coordinates })
                .First(b => agency.baseLayout.IsBuildingValid(b, true));
            Assert.True(viewer.client.Send(new NetMessages.BuildingCreate { agency = agency, building = building }, true));
        }
        // Finishing every current building makes the new buildings usable within the same turn.
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.FinishCurrentBuildings }, true));
    }

    // The popup a screen queued last: it waits behind the ownership popup.
    static T QueuedPopup<T>(Controller controller) where T : UIPopupElement
    {
        // LastOrDefault returns null when no popup of type T is waiting, and Pump callers rely on
        // that null.
        return Field<System.Collections.Generic.List<UIPopupElement>>(controller.gameUI, "waiting").OfType<T>().LastOrDefault();
    }
}
