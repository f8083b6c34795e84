/*
 * Tests that boot the game headless and drive it through its screens and network messages, then
 * check the effects on the simulation, the settings on disk and the audio. Each test starts its
 * own controller with Game.Boot. Game.Pump then runs frames until a condition holds, which bridges
 * the UI's frame-by-frame transitions. The Field helper reads serialized fields by reflection, so
 * tests can press buttons and read texts the screens do not expose. The other parts of this
 * partial class use it for the same purpose.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Valrovel;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The tests of one run of the game, from its start, in order.</summary>
public partial class GameTests
{
    [Fact]
    public void T1_BootShowsTitleScreenBehindOwnershipPopup()
    {
        Controller controller = Game.Boot();

        Assert.Same(controller.clientViewer.stateTitleScreen, controller.gameUI.state);
        Assert.True(controller.gameUI.GetElement<TitleScreen>().gameObject.activeInHierarchy);
        Assert.NotEmpty(controller.GameData.missionTemplates);
        Assert.False(controller.skipValidation);
        Assert.True(AudioManager.Instance.IsClipPlaying(AudioClipId.Music_Title));

        // The ownership check fails without the platform: its popup shows the localised message.
        Assert.True(controller.gameUI.popupsActive);
        GenericPopupElement popup = OwnershipPopup(controller);
        string message = Localisation.instance.Localise("Message_PC_Auth_Failure");
        // Comparing against the key itself makes the popup match meaningful: if Localise handed
        // back the bare key, finding that text would not show that the message was localised.
        Assert.NotEqual("Message_PC_Auth_Failure", message);
        Assert.Contains(popup.GetComponentsInChildren<TMP_Text>(true), t => t.text == message);
    }

    [Fact]
    public void T2_OptionChangedOnTheOptionsScreenIsSaved()
    {
        Controller controller = Game.Boot();
        bool before = controller.settings.general.gameplayTurnWarning;
        controller.gameUI.GetElement<TitleScreen>().Options();
        // A prefix match accepts whichever options state the title screen enters.
        Game.Pump(() => controller.gameUI.state.name.StartsWith("stateOptions"));
        OptionsScreen options = controller.gameUI.GetElement<OptionsScreen>();

        // Setting the toggle to the opposite of the stored value guarantees a change whatever the
        // starting setting was.
        Field<OptionsScreenToggle>(options, "turnWarningToggle").GetComponentInChildren<Toggle>(true).isOn = !before;
        Field<Button>(options, "backButton").onClick.Invoke();

        Assert.Equal(!before, controller.settings.general.gameplayTurnWarning);
        // Reading the file, not just the in-memory settings, shows that pressing back wrote
        // general.json to disk.
        string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings", "general.json"));
        Assert.Equal(!before, (bool)JObject.Parse(saved)["gameplayTurnWarning"]);
    }

    [Fact]
    public void T3_NewGameTakesResearchAndAdvancesTurnOnceEveryAgencyHasEnded()
    {
        Controller controller = Game.Boot();
        bool ready = false;
        // StartNewGame finishes asynchronously, so the callback raises a flag and Pump waits for
        // it.
        controller.gameUI.GetElement<NewGameScreen>().StartNewGame(Agency.Type.USA, false, () => ready = true);
        Game.Pump(() => ready);

        Simulation simulation = controller.host.simulation;
        Universe universe = simulation.universe;
        Assert.Equal(5, universe.agencies.Count);
        // Five agencies with four of them AI leaves exactly one human agency, the player's.
        Assert.Equal(4, universe.agencies.Count(a => a.isAI));
        Assert.All(universe.agencies, a => Assert.True(a.funds > 0 && a.baseLayout != null));

        Agency player = controller.activeClient.agency;
        // Picks the first node that still has research for the player to do and whose dependencies
        // are all met. A dependency with no research for this agency type counts as met, so a node
        // behind only research-less nodes qualifies.
        TechNodeData node = simulation.gamedata.techTrees.SelectMany(t => t.GetTechNodes()).First(n =>
            n.GetResearch(player.type, simulation) is Data.Research r && !player.HasCompletedResearch(r) &&
            n.GetNodeDependencies(player, simulation).All(d => d.GetResearch(player.type, simulation) is not Data.Research dr || player.HasCompletedResearch(dr)));
        string research = node.GetResearch(player.type, simulation).id;
        Assert.True(controller.activeClient.Send(new NetMessages.AgencySetActiveResearch { agency = player, node = node, research = research }, true));
        Assert.Equal(research, player.activeResearch.id);

        // The turn waits for the player; the AIs then end theirs on the engine's frames.
        int turn = universe.turn;
        // With 300 frames run and no end turn from the player, an unchanged turn shows that the
        // AIs alone cannot advance it.
        for (int i = 0; i < 300; i++) UnityEngine.Engine.Step();
        Assert.Equal(turn, universe.turn);
        controller.clientViewer.EndTurn();
        Game.Pump(() => universe.turn == turn + 1);
    }

    [Fact]
    public void T4_BuildingIsRefusedWhereOneStandsAndBuiltWhereFree()
    {
        Controller controller = Game.Boot();
        Simulation simulation = controller.simulation;
        Agency player = controller.activeClient.agency;
        Data.Blueprint lab = simulation.gamedata.blueprints.First(b => b.id == "Building_ResearchLab");
        Assert.True(simulation.GetAgencyIsBlueprintAvailable(player, lab));
        int funds = player.funds;
        int count = player.buildings.Count;

        // Placed on the first existing building's position, the lab overlaps it, so the send must
        // fail and leave funds untouched.
        Data.Building onTaken = new Data.Building { blueprintId = lab.id, position = player.buildings[0].position };
        Assert.False(controller.activeClient.Send(new NetMessages.BuildingCreate { agency = player, building = onTaken }, true));
        Assert.Equal(funds, player.funds);

        // Scans cells in layout order and takes the first where a lab would be valid; First throws
        // if no cell is free.
        Data.Building onFree = player.baseLayout.cells
            .Select(c => new Data.Building { blueprintId = lab.id, position = c.coordinates })
            .First(b => player.baseLayout.IsBuildingValid(b, true));
        Assert.True(controller.activeClient.Send(new NetMessages.BuildingCreate { agency = player, building = onFree }, true));
        Assert.Equal(count + 1, player.buildings.Count);
        Assert.True(player.funds < funds);

        // A lab going up beside mission control adds no science until it is built.
        Data.Building control = player.buildings.First(b => b.blueprintId == "Building_MissionControl");
        // Science is read before the adjacent lab is placed, so equality afterwards shows the
        // unfinished lab adds nothing.
        int science = simulation.GetAgencyIncomeScience(player);
        Data.Building byControl = player.baseLayout.cells
            .Select(c => new Data.Building { blueprintId = lab.id, position = c.coordinates })
            .First(b => player.baseLayout.IsBuildingValid(b, true) && Data.Building.Adjacent(b, control));
        Assert.True(controller.activeClient.Send(new NetMessages.BuildingCreate { agency = player, building = byControl }, true));
        Assert.Equal(science, simulation.GetAgencyIncomeScience(player));
    }

    [Fact]
    public void T5_SavedGameLoadsBackWithItsUniverse()
    {
        Controller controller = Game.Boot();
        Universe saved = controller.simulation.universe;
        int turn = saved.turn;
        // A snapshot of value tuples, not the agencies themselves, so it stays comparable after
        // the universe is replaced; the ?. keeps agencies without active research as a null id.
        var agencies = saved.agencies.Select(a => (a.type, a.funds, a.activeResearch?.id)).ToList();
        SaveInfo info = controller.clientViewer.GenerateSaveInfo(SaveType.Normal, true);
        SaveLoad.Outcome? outcome = null;
        controller.clientViewer.SaveGame(info, o => outcome = o);
        Game.Pump(() => outcome != null);
        Assert.Equal(SaveLoad.Outcome.Success, outcome);

        SaveInfo[] listed = null;
        // GetAllSaveInfos is a coroutine and only runs when a MonoBehaviour starts it; the
        // callback then fills listed.
        controller.StartCoroutine(Saves.GetAllSaveInfos(all => listed = all));
        Game.Pump(() => listed != null);
        bool? loaded = null;
        // Single by name fails if the save is missing or if several saves share the name.
        controller.clientViewer.LoadAndEnterGame(listed.Single(i => i.name == info.name), ok => loaded = ok);
        Game.Pump(() => loaded != null);

        Assert.True(loaded);
        Universe universe = controller.simulation.universe;
        // NotSame proves the load built a new universe instead of keeping the running one, so the
        // equal values below come from the save file.
        Assert.NotSame(saved, universe);
        Assert.Equal(turn, universe.turn);
        Assert.Equal(agencies, universe.agencies.Select(a => (a.type, a.funds, a.activeResearch?.id)));
    }

    [Fact]
    public void T6_FinalMarsMissionWinsTheGame()
    {
        Controller controller = Game.Boot();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        // A local shorthand that sends one cheat for the player's agency and returns whether the
        // client accepted it.
        bool Cheat(Simulation.Cheat cheat) => viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = cheat }, true);

        viewer.EnterRaceToMarsContext();
        Game.Pump(() => controller.gameUI.state == viewer.stateRace);
        Assert.False(controller.simulation.HasAgencyUnlockedMarsPreparation(agency));

        Assert.True(Cheat(Simulation.Cheat.StartEra3));
        Assert.True(controller.simulation.HasAgencyUnlockedMarsPreparation(agency));
        Assert.True(Cheat(Simulation.Cheat.ScheduleMarsMission));
        Mission final = agency.missions.Single(m => m.template.IsFinalMarsMission);
        // Launched, the final mission shows its summary as the launch screen does: it adds no experience, so no readiness.
        Assert.True(viewer.client.Send(new NetMessages.MissionSucceedLaunch { agency = agency, missionGuid = final.guid,
            launchResult = new Mission.LaunchResult { launchEvent = new Mission.LaunchResult.LaunchEvent(), state = Mission.LaunchResult.State.Success } }, true));
        viewer.EnterMissionResultsContext(final, true, 0, null, false);
        MissionSummaryMarsReadiness readiness = Field<MissionSummaryMarsReadiness>(SummaryShown(controller), "marsReadiness");
        // The final mission adds no experience, so the readiness total shows "+ 0%".
        Assert.Equal("+ 0%", Field<TextSetter>(readiness, "totalIncrease").text);
        Assert.True(Cheat(Simulation.Cheat.SucceedCurrentMissions));

        Assert.Equal(Mission.EState.Successful, final.missionState);
        Assert.True(agency.victorious);
        Assert.True(controller.simulation.universe.IsFinished);
    }

    [Fact]
    public void T9_OwnershipPopupOkQuitsTheGame()
    {
        Controller controller = Game.Boot();
        // The OK button is found by its localised label, so a change in button order does not
        // affect the test.
        Button ok = OwnershipPopup(controller).GetComponentsInChildren<Button>(true)
            .First(b => b.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == Localisation.instance.Localise("button_ok")));

        Assert.False(Engine.quitRequested);
        // Executing a pointer click through the event system runs the button's handlers as a real
        // click would.
        ExecuteEvents.Execute(ok.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        Assert.True(Engine.quitRequested);
    }

    static T Field<T>(object owner, string name)
    {
        // Looks up an instance field by name, public or not, on the object's runtime type. A wrong
        // name gives null from GetField and so a NullReferenceException, and a wrong T gives an
        // InvalidCastException.
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
    }

    static GenericPopupElement OwnershipPopup(Controller controller)
    {
        // Expects exactly one active generic popup; Single throws if none is showing or if several
        // are.
        return (GenericPopupElement)controller.gameUI.popupInstances.Single(p => p is GenericPopupElement && p.gameObject.activeInHierarchy);
    }
}
