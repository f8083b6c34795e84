using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valrovel;
using Valrovel.View;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("ByNameOrderer", "Tests")]

/// <summary>
/// Starts the game once, exactly as the program does (the game keeps static state, as it would
/// in one run of the player), then pumps the engine's frames.
/// </summary>
public static class Game
{
    static UIPopupElement ownershipPopup;

    public static Controller Boot()
    {
        if (Controller.Instance == null)
        {
            Program.Boot();
            Pump(() => Controller.Initialised);
            ownershipPopup = Controller.Instance.gameUI.popupInstances.Single(p => p.gameObject.activeInHierarchy);
        }
        return Controller.Instance;
    }

    /// <summary>
    /// Leaves any game for the title as Main Menu does, starts a new game from the new game screen
    /// and enters the solar view as the closed popup queue would.
    /// </summary>
    public static Controller NewGame(Agency.Type agency = Agency.Type.USA)
    {
        Controller controller = Boot();
        ClientViewer viewer = controller.clientViewer;
        if (viewer.client != null || controller.gameUI.state != viewer.stateTitleScreen)
        {
            // A player leaves a game with its popups answered; behind the ownership popup they wait
            // on, and a screen forcing its own popup forward (crew rename) would bring one up in
            // front of the ownership popup in a later game.
            var waiting = (List<UIPopupElement>)typeof(UIStateController).GetField("waiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller.gameUI);
            foreach (UIPopupElement popup in waiting.Concat(controller.gameUI.popupInstances.Where(p => p.open)).Where(p => p != ownershipPopup).ToList())
                popup.Close(false);
            controller.gameUI.RefreshPopups();
            viewer.EnterTitleContext();
            Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);
            for (int i = 0; i < 120; i++)
                Engine.Step();
        }
        bool ready = false;
        controller.gameUI.GetElement<NewGameScreen>().StartNewGame(agency, false, () => ready = true);
        Pump(() => ready);
        controller.gameUI.GetElement<SolarScreen>().EnterNavigateState();
        Pump(() => !controller.gameUI.IsProcessing);
        return controller;
    }

    public static void Pump(Func<bool> until, int maxFrames = 20000, [CallerArgumentExpression("until")] string what = null)
    {
        for (int i = 0; i < maxFrames && !until(); i++)
            Engine.Step();
        Assert.True(until(), what + " did not come true within " + maxFrames + " frames");
    }
}

/// <summary>The game's tests follow one run of the game: they run in the order of their names.</summary>
public class ByNameOrderer : ITestCaseOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
        return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
