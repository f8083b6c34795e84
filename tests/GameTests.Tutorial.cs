/*
 * Drives the tutorial's first objective set through the real screens and checks the HUD objective
 * list as each step lands. NewTutorialGame starts a game with the tutorial toggle on, then the
 * test picks research, places a Research Lab and ends the turn. After each step,
 * EnterSolarBehindPopups returns to the solar view and the test pumps frames until Ticks shows the
 * expected checkmarks. Rows and Ticks read only the list's visible rows, in order.
 */
using System.Linq;
using Valrovel;
using Valrovel.Tutorial.Objectives;
using Valrovel.View;
using Valrovel.View.Research;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorial, with the new game's tutorial toggle on: its first objective set.</summary>
public partial class GameTests
{
    [Fact]
    public void T7I_1_FirstObjectiveSetCompletesAsThePlayerTakesItsSteps()
    {
        Controller controller = NewTutorialGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        // The toggle set in NewTutorialGame must have reached the game: a stats entry for the
        // active tutorial has to exist before any objective is checked.
        Assert.True(GameStats.HasEntry("Tutorial", "Tutorial_Active"));
        TutorialObjectiveList list = Field<TutorialObjectiveList>(controller.gameUI.GetElement<HUDObjectiveList>(), "objectiveList");
        // The list is filled over later frames, so the test waits for both an active set and a
        // visible list; Rows skips inactive children and would otherwise find nothing.
        Game.Pump(() => list.ActiveSet != null && list.gameObject.activeInHierarchy);
        Assert.Equal("FirstSteps", list.ActiveSet.id);
        Assert.Equal(new[] { "Choose a research project", "Build a Research Lab at your base", "End the turn" }, Rows(list).Select(r => Field<AutoLocalise>(r, "textObjective").text));
        Assert.Equal(new[] { false, false, false }, Ticks(list));

        // Research: a node of the tree shown is clicked, and leaving the screen sends the choice.
        viewer.EnterResearchContext();
        Game.Pump(() => controller.gameUI.state == viewer.stateResearch && !controller.gameUI.IsProcessing);
        ResearchTreeScreen research = controller.gameUI.GetElement<ResearchTreeScreen>();
        // Takes the first node the agency can research now and hasn't completed; GetMappedNode can
        // give null, and First skips those.
        ResearchTreeNode node = research.TreeState.ActiveTree.GetTechNodes()
            .Where(n => n.GetResearch(agency.type, controller.simulation) is Data.Research r && research.TreeState.IsResearchUnlockable(r) && !research.TreeState.IsResearchCompleted(r))
            .Select(n => research.TreeState.GetMappedNode(n)).First(n => n != null);
        // A pointer click sent straight to the node's object, the way a mouse click would reach
        // it.
        ExecuteEvents.Execute(node.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        // BackAction returns a delegate, and the second pair of parentheses runs it to leave the
        // screen.
        research.BackAction()();
        EnterSolarBehindPopups(controller);
        Game.Pump(() => Ticks(list).SequenceEqual(new[] { true, false, false }));
        Assert.NotNull(agency.activeResearch);

        // Base: the lab is chosen from the build list, follows the cursor to a free cell and is confirmed there.
        BaseScreen baseScreen = controller.gameUI.GetElement<BaseScreen>();
        baseScreen.EnterMainState();
        Game.Pump(() => !controller.gameUI.IsProcessing && baseScreen.IsMainState);
        baseScreen.EnterPurchaseState();
        BuildingListToggle lab = baseScreen.buildingPurchaseElement.GetComponentsInChildren<BuildingListToggle>().Single(t => t.BuildingId == "Building_ResearchLab");
        Field<UIOnClicks>(lab, "clicks").onClick.Invoke();
        baseScreen.buildingPurchaseElement.confirmButton.onClick.Invoke();
        Game.Pump(() => baseScreen.IsBuildingBuildEditState && baseScreen.SelectedBuildingObject != null);
        BuildingObject placed = baseScreen.SelectedBuildingObject;
        // Contains is used as a search: the lambda moves the building to each cell in turn and
        // stops at the first valid one, so the building stays there for Confirm; the assertion
        // fails if no cell is valid.
        Assert.Contains(agency.baseLayout.cells, c => { placed.Coordinates = c.coordinates; return baseScreen.Scene.IsBuildingValid(placed); });
        baseScreen.buildingEditElement.Confirm();
        // The lab is only ordered here, not yet built.
        Assert.Contains(agency.buildings, b => b.Blueprint.id == "Building_ResearchLab" && !b.IsComplete);
        baseScreen.GoBack();
        EnterSolarBehindPopups(controller);
        Game.Pump(() => Ticks(list).SequenceEqual(new[] { true, true, false }));

        // The turn ends: the set is ticked off, recorded and the list hides.
        int turn = controller.simulation.universe.turn;
        viewer.EndTurn();
        Game.Pump(() => controller.simulation.universe.turn == turn + 1);
        Game.Pump(() => Ticks(list).All(t => t));
        Game.Pump(() => GameStats.HasEntry("TutorialObjective", "FirstSteps") && list.ActiveSet == null && !list.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// A new game as <see cref="Game.NewGame"/> starts it, with the experience screen's tutorial
    /// toggle switched on first.
    /// </summary>
    static Controller NewTutorialGame()
    {
        Controller controller = Game.Boot();
        ClientViewer viewer = controller.clientViewer;
        // A booted controller may still hold a client or another screen, so it returns to the
        // title first and steps 120 extra frames before the new game screen is used.
        if (viewer.client != null || controller.gameUI.state != viewer.stateTitleScreen)
        {
            viewer.EnterTitleContext();
            Game.Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);
            for (int i = 0; i < 120; i++)
                Engine.Step();
        }
        NewGameScreen screen = controller.gameUI.GetElement<NewGameScreen>();
        ExperienceSelect experience = screen.GetScreenElement<ExperienceSelect>();
        // The experience screen reads the child Toggle, and the next line confirms its difficulty
        // followed.
        Field<OptionsScreenToggle>(experience, "tutorialEnabledToggle").GetComponentInChildren<Toggle>(true).isOn = true;
        Assert.True(experience.Difficulty.tutorialEnabled);
        bool ready = false;
        // Starting completes through the callback, so the test pumps until it has run.
        screen.StartNewGame(Agency.Type.USA, false, () => ready = true);
        Game.Pump(() => ready);
        controller.gameUI.GetElement<SolarScreen>().EnterNavigateState();
        Game.Pump(() => !controller.gameUI.IsProcessing);
        return controller;
    }

    /// <summary>
    /// Back to the default view: on turn 0 the introduction popup waits behind the ownership
    /// popup, so the solar view is entered as the closed popup queue would.
    /// </summary>
    static void EnterSolarBehindPopups(Controller controller)
    {
        Game.Pump(() => !controller.gameUI.IsProcessing);
        SolarScreen solar = controller.gameUI.GetElement<SolarScreen>();
        if (!solar.IsNavigationState)
            solar.EnterNavigateState();
        Game.Pump(() => solar.IsNavigationState && !controller.gameUI.IsProcessing);
    }

    static TutorialObjectiveElement[] Rows(TutorialObjectiveList list)
    {
        // Passing false leaves hidden rows out of the count.
        return list.GetComponentsInChildren<TutorialObjectiveElement>(false);
    }

    static bool[] Ticks(TutorialObjectiveList list)
    {
        // A row counts as ticked when its checkmark object is itself active; activeSelf still
        // answers while the whole list is hidden.
        return Rows(list).Select(r => Field<RectTransform>(r, "rectCheckmark").gameObject.activeSelf).ToArray();
    }
}
