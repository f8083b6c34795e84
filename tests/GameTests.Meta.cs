/*
 * Checks what the title screen offers outside a running game: Continue loading the newest save,
 * the Spacepedia's read state, file and unlock toast, and the scenario screen for the AI-only and
 * agency-choice scenarios. Helpers prefixed Meta drive these paths. MetaConfirmScenario picks a
 * scenario from the title, MetaClickOverlay clicks the AI overlay at screen coordinates, and
 * MetaSave waits for a save's callback. MetaFirstRunSpacepedia deletes the Spacepedia file and
 * reloads settings, so the unlock state is read again before a game is started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valrovel;
using Valrovel.Spacepedia;
using Valrovel.TechTrees.Runtime;
using Valrovel.View;
using Xunit;

/// <summary>Continue, the Spacepedia and its toast, the scenario screen.</summary>
public partial class GameTests
{
    /// <summary>
    /// Saves on one turn and again on the next. Continue must then load a new universe that is on
    /// the later turn.
    /// </summary>
    [Fact]
    public void T7D_1_ContinueLoadsTheNewestOfTwoSaves()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Universe universe = controller.simulation.universe;
        int turn = universe.turn;
        SaveInfo first = MetaSave(controller);

        viewer.EndTurn();
        Game.Pump(() => universe.turn == turn + 1);
        // Save names carry the time to the second: the second save must not overwrite the first.
        while (DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss") == first.time.ToString("yyyy-MM-dd-hh-mm-ss"))
            Thread.Sleep(50);
        SaveInfo second = MetaSave(controller);
        Assert.NotEqual(first.name, second.name);

        viewer.EnterTitleContext();
        Game.Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);
        controller.gameUI.GetElement<TitleScreen>().ContinueGame();
        // Waits until a new universe object exists and the UI has finished processing before the
        // turn is compared.
        Game.Pump(() => viewer.client != null && controller.simulation.universe != universe && !controller.gameUI.IsProcessing);

        Assert.Equal(turn + 1, controller.simulation.universe.turn);
    }

    [Fact]
    public void T7D_2_SpacepediaArticleOpenedFromTheTitleIsMarkedReadAndSaved()
    {
        Controller controller = MetaFirstRunSpacepedia();
        Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        // After the reload, a new game lists the article but marks it unread.
        Assert.False(controller.spacepedia.unlockedArticles["Agency_Overview"]);
        viewer.EnterTitleContext();
        Game.Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);

        controller.gameUI.GetElement<TitleScreen>().Spacepedia();
        Game.Pump(() => controller.gameUI.state == viewer.stateSpacepedia);
        SpacepediaScreen screen = controller.gameUI.GetElement<SpacepediaScreen>();
        SpacepediaEntryArticle entry = screen.GetComponentsInChildren<SpacepediaEntryArticle>()
            .Single(e => Field<Article>(e, "article")?.ID == "Agency_Overview");
        // The entry's category toggle is switched on before the entry's button is clicked.
        entry.parentCategory.toggle.isOn = true;
        Field<Button>(entry, "button").onClick.Invoke();

        Assert.Equal("Agency_Overview", screen.articleViewer.activeArticle.ID);
        Assert.True(controller.spacepedia.unlockedArticles["Agency_Overview"]);

        screen.Back();
        // Two Backs leave the article and then the Spacepedia, returning to the title, and the
        // file is then read to check the read flag was written.
        screen.Back();
        Game.Pump(() => controller.gameUI.state == viewer.stateTitleScreen);
        JObject saved = JObject.Parse(File.ReadAllText(MetaSpacepediaFile));
        Assert.True((bool)saved["unlockedArticles"]["Agency_Overview"]);
    }

    [Fact]
    public void T7D_3_CompletedResearchUnlocksItsArticleWithAToast()
    {
        Controller controller = MetaFirstRunSpacepedia();
        Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Simulation simulation = controller.simulation;
        Agency player = viewer.client.agency;
        Data.Research research = simulation.GetResearch("Lunar_Flyby");
        // The moon article is not listed at all before the research is done.
        Assert.False(controller.spacepedia.unlockedArticles.ContainsKey("Space_Moon"));

        // Research itself is tested elsewhere: science by cheat, then the research's turns.
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = player, cheat = Simulation.Cheat.IncreaseScienceIncome }, true));
        TechNodeData node = simulation.GetNodeFromResearch(research);
        Assert.True(viewer.client.Send(new NetMessages.AgencySetActiveResearch { agency = player, node = node, research = research.id }, true));
        // Science income is raised by cheat, and turns are ended one at a time, at most ten, until
        // the research completes.
        for (int i = 0; i < 10 && !player.HasCompletedResearch(research); i++)
        {
            int turn = simulation.universe.turn;
            viewer.EndTurn();
            Game.Pump(() => simulation.universe.turn == turn + 1);
        }
        Assert.True(player.HasCompletedResearch(research));

        // Completing the research lists the article as unread, writes it to the Spacepedia file
        // and queues it for the toast.
        Assert.False(controller.spacepedia.unlockedArticles["Space_Moon"]);
        Game.Pump(() => File.ReadAllText(MetaSpacepediaFile).Contains("Space_Moon"));
        List<string> queued = Field<List<string>>(viewer.spacepediaToast, "articlesToDisplay");
        Assert.Contains("Space_Moon", queued);

        // The toast is played as the default context plays it once no popup is queued; it then
        // waits behind the open popup.
        List<string> errors = new List<string>();
        // Records only exceptions whose message or stack mentions SpacepediaToast, and the handler
        // is removed in finally even if a step throws.
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception && (message + stack).Contains("SpacepediaToast")) errors.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            controller.spacepedia.DisplayToast();
            // Thirty engine steps give the toast time to run, after which its queue must be empty
            // and no such exception logged.
            for (int i = 0; i < 30; i++) Engine.Step();
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        Assert.Empty(errors);
        Assert.Empty(queued);
    }

    [Fact]
    public void T7D_4_ScenarioScreenStartsAGameWithTheScenariosAgencies()
    {
        Controller controller = Game.Boot();
        Data.Scenario scenario = MetaConfirmScenario(controller, "Scenario_AIOnly");
        // Waits for the host and all five agencies, then checks that the agency types match the
        // scenario's active agencies in the same order.
        Game.Pump(() => controller.host != null && controller.simulation.universe.agencies.Count == 5);

        Assert.Equal(scenario.agencies.Where(a => a.isActive).Select(a => a.type), controller.simulation.universe.agencies.Select(a => a.type));
        Assert.True(controller.host.isAIGame);
    }

    [Fact]
    public void T7D_5_AIOnlyOverlayButtonsStepATurnSaveAndListTheSave()
    {
        Controller controller = Game.Boot();
        MetaConfirmScenario(controller, "Scenario_AIOnly");
        Game.Pump(() => controller.host != null && controller.simulation.universe.agencies.Count == 5 && controller.simulation.universe.IsActive);
        Universe universe = controller.simulation.universe;
        // The first agency's client owns the AI controller whose overlay and save list are used
        // below.
        controller.host.TryGetAgencyClient(universe.agencies[0], out Client first);
        AIController ai = first.aiController;
        int turn = universe.turn;

        // The overlay's buttons are 100 by 20 at the screen's top right, 2 apart (GUI rows from the
        // top); Input takes pixels from the bottom left.
        MetaClickOverlay(5);
        // Row 5 is Next Turn, so the universe must advance exactly one turn.
        Game.Pump(() => universe.turn == turn + 1);

        // AI saves of earlier runs stay on disk: the new one is told by its time.
        DateTime before = DateTime.UtcNow;
        MetaClickOverlay(2);
        Game.Pump(() => Field<List<SaveInfo>>(ai, "savesInfos")?.Any(i => i.time >= before) == true);
        // Single requires exactly one save at least as new as the click, and it must record the
        // new turn, the AI save type and the scenario.
        SaveInfo saved = Field<List<SaveInfo>>(ai, "savesInfos").Single(i => i.time >= before);
        Assert.Equal(turn + 1, saved.turn);
        Assert.Equal(SaveType.AI, saved.type);
        Assert.Equal("Scenario_AIOnly", saved.scenario);

        MetaClickOverlay(3);
        // Row 3 is Load, which sets the overlay to show its save list, and the new save must be in
        // it.
        Game.Pump(() => Field<bool>(ai, "showSavesInfos"));
        Assert.Contains(Field<List<SaveInfo>>(ai, "savesInfos"), i => i.name == saved.name);
    }

    [Fact]
    public void T7D_6_ScenarioWithAChoiceStartsWithTheAgencyPickedInThePicker()
    {
        Controller controller = Game.Boot();
        ClientViewer viewer = controller.clientViewer;
        Data.Scenario scenario = MetaConfirmScenario(controller, "Scenario_Default");
        Assert.True(scenario.canChooseAgency);
        Game.Pump(() => controller.gameUI.state == viewer.stateNewGameScreen);
        NewGameScreen picker = controller.gameUI.GetElement<NewGameScreen>();
        AgencySelect agencies = picker.GetScreenElement<AgencySelect>();

        // Back returns to the scenario screen; picking again and continuing starts the scenario.
        Field<Button>(picker, "backButton").onClick.Invoke();
        Game.Pump(() => controller.gameUI.state == viewer.stateScenarioSelection);
        MetaConfirmScenario(controller, "Scenario_Default");
        Game.Pump(() => controller.gameUI.state == viewer.stateNewGameScreen);
        // The private tab mappings are read as a plain Array, and each element's agency and
        // agencySelectToggle fields are fetched by reflection to find Japan's toggle.
        object tab = Field<Array>(agencies, "agencyTabMappings").Cast<object>().Single(m => (Agency.Type)m.GetType().GetField("agency").GetValue(m) == Agency.Type.Japan);
        AgencySelectToggle toggle = (AgencySelectToggle)tab.GetType().GetField("agencySelectToggle").GetValue(tab);
        // A pointer click is sent to the toggle's event object, as the mouse would send it.
        ExecuteEvents.Execute(Field<UIOnClicks>(toggle, "toggleEvents").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Assert.Equal(Agency.Type.Japan, agencies.SelectedAgencyType);
        Field<Button>(picker, "continueButton").onClick.Invoke();
        Game.Pump(() => controller.host != null && controller.simulation.universe.agencies.Count == 5 && viewer.client != null);

        Assert.Equal(Agency.Type.Japan, viewer.client.agency.type);
        // Japan must be the player's agency and the only agency not run by AI.
        Assert.Equal(new[] { Agency.Type.Japan }, controller.simulation.universe.agencies.Where(a => !a.isAI).Select(a => a.type));
    }

    /// <summary>From the title, the Scenario button, then the scenario's list item and Confirm.</summary>
    static Data.Scenario MetaConfirmScenario(Controller controller, string id)
    {
        ClientViewer viewer = controller.clientViewer;
        // The title is skipped when the scenario screen is already open, as on the second call
        // after the picker's Back.
        if (controller.gameUI.state != viewer.stateScenarioSelection)
        {
            viewer.EnterTitleContext();
            Game.Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);
            controller.gameUI.GetElement<TitleScreen>().Scenario();
            Game.Pump(() => controller.gameUI.state == viewer.stateScenarioSelection);
        }
        ScenarioScreen screen = controller.gameUI.GetElement<ScenarioScreen>();
        Data.Scenario scenario = controller.GameData.scenarios.Single(s => s.id == id);
        // The list item is matched on its name tag, built as Name_ plus the id in lower case, then
        // clicked by pointer event and confirmed.
        ScenarioItem item = screen.GetComponentsInChildren<ScenarioItem>().Single(i => Field<AutoLocalise>(i, "nameText").tag == ("Name_" + scenario.id).ToLowerInvariant());
        ExecuteEvents.Execute(item.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Field<Button>(screen, "confirmButton").onClick.Invoke();
        return scenario;
    }

    /// <summary>Clicks the AI overlay's button in the given row (0 Main Menu, 2 Save, 3 Load, 4 Play Auto, 5 Next Turn; 10 more pixels from row 4), as the mouse does.</summary>
    static void MetaClickOverlay(int row)
    {
        // Rows are 22 pixels apart (a 20-pixel button plus a 2-pixel gap), with 10 more from row
        // 4, and 10 is added to reach the button's middle. For row 5 top is 5 × 22 + 10 = 120, so
        // the click lands at height − 130. For row 2 it lands at height − 54, and 50 pixels in
        // from the right edge is the middle of a 100-wide button.
        float top = row * 22f + (row >= 4 ? 10f : 0f);
        Input.Click(new Vector2(Screen.width - 50f, Screen.height - (top + 10f)));
    }

    static string MetaSpacepediaFile => Path.Combine(Application.persistentDataPath, "spacepedia", "spacepedia.json");

    static SaveInfo MetaSave(Controller controller)
    {
        SaveInfo info = controller.clientViewer.GenerateSaveInfo(SaveType.Normal, true);
        SaveLoad.Outcome? outcome = null;
        // Pumps until the save callback has set an outcome, then requires Success before returning
        // the info used for the save's name and time.
        controller.clientViewer.SaveGame(info, o => outcome = o);
        Game.Pump(() => outcome != null);
        Assert.Equal(SaveLoad.Outcome.Success, outcome);
        return info;
    }

    /// <summary>The Spacepedia as on the game's first run: no state file, read again as the game reads it.</summary>
    static Controller MetaFirstRunSpacepedia()
    {
        Controller controller = Game.Boot();
        File.Delete(MetaSpacepediaFile);
        bool done = false;
        // MetaThen runs the settings reload as a nested coroutine and sets done only when it has
        // finished.
        controller.StartCoroutine(MetaThen(controller.ReloadSettings(), () => done = true));
        Game.Pump(() => done);
        return controller;
    }

    static IEnumerator MetaThen(IEnumerator routine, Action then)
    {
        // Yielding the inner enumerator makes Unity run it to completion before then is called.
        yield return routine;
        then();
    }
}
