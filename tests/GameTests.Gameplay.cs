/*
 * Plays missions through the game's own screens from a freshly started game and checks what a
 * completed, autoresolved or aborted mission does to the agency. LaunchedMission cheats a mission
 * into being and sends a successful launch. The tests then either enter gameplay with
 * EnterGameplay or use the mission control sidebar. Controls are reached through fields read by
 * name with Field and clicked by invoking their onClick, and Game.Pump is given the condition each
 * step waits for. Answer, ResolveTurn and SummaryShown wait out popups, event results and tweens,
 * and Continue sends the result before funds, support, milestones and mission state are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Valrovel;
using Valrovel.Autoresolve;
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Mission gameplay and autoresolve, from a launched mission.</summary>
public partial class GameTests
{
    /// <summary>
    /// Uses up the satellite mission's actions, undoes one, ends the turn with one action left and
    /// completes the task once the basic objective is met, then checks the summary, the milestone
    /// award, phase 0's rewards and the autosave.
    /// </summary>
    [Fact]
    public void T7C_GameplayTaskFinishedByQueuedActionsAppliesItsRewards()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        Mission mission = LaunchedMission(controller, "Artificial_Satellite");
        // Funds and support are taken before gameplay so the rewards can be checked as
        // differences, and started is the lower bound for the autosave's time.
        int funds = agency.funds, support = agency.support;
        DateTime started = DateTime.Now;

        MissionGameplayScreen screen = EnterGameplay(controller, mission);
        MissionGameplaySimulation sim = screen.MissionSim;
        MissionGameplayActionElement transmit = screen.GetComponentsInChildren<MissionGameplayModuleElement>()
            .SelectMany(m => m.GetComponentsInChildren<MissionGameplayActionElement>()).Single();
        // After three repeat clicks no action is left and Communication stands at 2. The undo
        // gives one action back, so ending the turn raises the unused-actions confirmation
        // answered below.
        for (int i = 0; i < 3; i++)
            transmit.onClicks.onRepeatClick.Invoke();
        Assert.Equal(0, sim.CurrentUnusedActions);
        Assert.Equal(2, sim.GetCurrentResources(false).Single(r => r.Name == "Communication").amount);
        Field<Button>(screen, "undoLastButton").onClick.Invoke();
        Assert.Equal(1, sim.CurrentUnusedActions);

        Field<Button>(screen, "endTurnButton").onClick.Invoke();
        Answer(controller, "Mission_Gameplay_Unused_Actions_Button_Confirm");
        // Once the turn is resolved, two turns remain and the basic objective must already be met,
        // which is what lets the complete-task button be used next.
        ResolveTurn(controller, screen);
        Assert.Equal(2, sim.TurnRemaining);
        Assert.True(sim.basicObjectiveMet);

        // Completing the task asks for confirmation in a popup whose confirm option carries the
        // abort popup's tag.
        Field<Button>(screen, "completeTaskButton").onClick.Invoke();
        Answer(controller, "Mission_Gameplay_Abort_Popup_Confirm");
        MissionSummary summary = SummaryShown(controller);
        Assert.Equal("Mission_Summary_Success", Field<AutoLocalise>(summary, "missionStatusText").tag, ignoreCase: true);
        // Exactly one milestone award popup must be open, and its rank text must equal the
        // localised Position_1 text.
        MilestoneAwardPopupElement award = controller.gameUI.popupInstances.OfType<MilestoneAwardPopupElement>().Single();
        Assert.Equal(Localisation.instance.Localise("Position_1"), Field<TextSetter>(award, "milestoneRank").text);

        Continue(summary);
        Assert.Equal(Mission.EState.Successful, mission.missionState);
        // Funds must rise by exactly phase 0's funds reward, while support only has to rise.
        Assert.Equal(funds + mission.template.GetPhaseMissionRewards(0).funds, agency.funds);
        Assert.True(agency.support > support);
        Assert.True(agency.HasCompletedMilestone(mission.template));
        // The summary's exit autosaves the finished mission.
        SaveInfo[] saves = null;
        // Starts a listing of save infos only while no list is held and Saves is idle. A list with
        // no autosave at least as new as started that carries the agency's current funds is
        // dropped, so a later pass asks again, and polling ends once such a save is listed.
        Game.Pump(() =>
        {
            if (saves == null && Saves.State == Saves.EState.None) controller.StartCoroutine(Saves.GetAllSaveInfos(all => saves = all));
            if (saves != null && !saves.Any(s => s.type == SaveType.Autosave && s.time >= started && s.funds == agency.funds)) saves = null;
            return saves != null;
        }, 1200);
    }

    /// <summary>
    /// Finishes the first phase of the lunar flyby and ends a turn so the mission needs attention.
    /// The sidebar must hide autoresolve under the default mode and show it after ChangeDifficulty
    /// selects all missions. The roll read before the click decides whether success or failure is
    /// expected.
    /// </summary>
    [Fact]
    public void T7C_AutoresolvedMissionOutcomeApplied()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        Mission mission = LaunchedMission(controller, "Lunar_Flyby");
        // Its first phase played, as the gameplay's summary sends it; the second is due a turn later.
        Assert.True(viewer.client.Send(new NetMessages.MissionPhaseFinish { agency = agency, missionGuid = mission.guid, missionTemplateID = mission.template.id,
            phaseIndex = 0, totalPhases = mission.template.PhaseCount, missionMarsReadiness = mission.marsReadiness }, true));
        int turn = controller.simulation.universe.turn;
        viewer.EndTurn();
        // Both conditions are awaited: the turn has advanced and the mission again needs
        // attention.
        Game.Pump(() => controller.simulation.universe.turn == turn + 1 && mission.RequiresAttention, 3000);
        // Funds are read after the turn has passed, so the turn's own income is not counted in the
        // autoresolve comparison.
        int funds = agency.funds;

        // The default mode autoresolves request missions alone: this milestone offers no autoresolve.
        MissionControl.Open(MissionControl.EState.PlannedMissions, mission);
        Game.Pump(() => Field<Mission>(MissionControl.MissionSidebar, "mission")?.guid == mission.guid, 200);
        Assert.False(Field<Button>(MissionControl.MissionSidebar, "autoResolveButton").gameObject.activeSelf);
        // All missions, as the options screen's game difficulty sends it.
        Data.Scenario.Modification modification = controller.simulation.universe.scenarioModification;
        // The current mission, resource and AI difficulties are sent back unchanged from the
        // scenario modification, so only the autoresolve mode differs.
        Assert.True(viewer.client.Send(new NetMessages.ChangeDifficulty { agency = agency, missionDifficulty = modification.missionDifficulty,
            resourceDifficult = modification.resourceDifficulty, aiDifficulty = modification.aiDifficulty, autoResolve = Data.EAutoResolve.AllMissions }, true));
        // Reopening the sidebar after the change lets it show the autoresolve button, and a
        // non-null autoResolveRoll shows the roll has been made.
        MissionControl.Open(MissionControl.EState.PlannedMissions, mission);
        Game.Pump(() => Field<AutoresolveMission>(MissionControl.MissionSidebar, "autoResolveRoll") != null, 200);
        Button autoresolve = Field<Button>(MissionControl.MissionSidebar, "autoResolveButton");
        Assert.True(autoresolve.gameObject.activeInHierarchy);
        // Any result other than Failure counts as success. Because the roll is read before the
        // click, the expected summary tag, mission state and funds direction are known in advance.
        bool success = Field<AutoresolveMission>(MissionControl.MissionSidebar, "autoResolveRoll").Result != AutoresolveMission.EResult.Failure;
        autoresolve.onClick.Invoke();
        Answer(controller, "Autoresolve_ConfirmPopup_Confirm");
        MissionSummary summary = SummaryShown(controller);
        Assert.Equal(success ? "Mission_Summary_Success" : "Mission_Summary_Failure", Field<AutoLocalise>(summary, "missionStatusText").tag, ignoreCase: true);

        Continue(summary);
        Assert.Equal(success ? Mission.EState.Successful : Mission.EState.Failed, mission.missionState);
        Assert.Equal(success, agency.HasCompletedMilestone(mission.template));
        // A success must leave funds higher than before and a failure lower.
        Assert.True(success ? agency.funds > funds : agency.funds < funds);
    }

    /// <summary>
    /// Adds the restart-task trait on the customise screen, starts a game with it, uses the one
    /// restart after a single action, and then aborts the mission from the pause screen to check
    /// the failure penalty.
    /// </summary>
    [Fact]
    public void T7C_RetriedTaskStartsAfreshAndAbortFailsTheMission()
    {
        // The retry comes with the agency trait picked on the customise screen.
        Controller controller = Game.Boot();
        // Passing true to GetComponentInChildren finds the customise screen even while it is
        // inactive on the new game screen.
        CustomiseAgency customise = controller.gameUI.GetElement<NewGameScreen>().GetComponentInChildren<CustomiseAgency>(true);
        Call(customise, "RefreshAgency", Agency.Type.USA);
        CustomiseAgencyTraits traits = customise.GetSubScreenElement<CustomiseAgencyTraits>();
        traits.Refresh();
        // Single requires exactly one agency trait with the RestartMissionTask value, and the
        // private OnTraitAdded is called with it as the screen's own handler would be.
        Call(traits, "OnTraitAdded", Data.instance.agencyTraits.Single(t => t.trait == Data.AgencyTrait.EAgencyTrait.RestartMissionTask));
        traits.OnContinue();
        Game.NewGame();
        // The custom agency data is cleared only after Game.NewGame has started the game.
        customise.ClearCustomAgencyData();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        Mission mission = LaunchedMission(controller, "Artificial_Satellite");
        int funds = agency.funds;

        MissionGameplayScreen screen = EnterGameplay(controller, mission);
        screen.GetComponentsInChildren<MissionGameplayModuleElement>().SelectMany(m => m.GetComponentsInChildren<MissionGameplayActionElement>()).Single()
            .onClicks.onRepeatClick.Invoke();
        Assert.Equal(1, screen.MissionSim.CurrentUnusedActions);
        Field<Button>(screen, "restartButton").onClick.Invoke();
        Answer(controller, "Mission_Gameplay_RestartTask_Confirm");
        // The restart is used up, the action count is back to 2 and the Communication resource
        // produced by the earlier action is gone.
        Assert.False(mission.canRestartTask);
        Assert.Equal(2, screen.MissionSim.CurrentUnusedActions);
        Assert.DoesNotContain(screen.MissionSim.GetCurrentResources(false), r => r.Name == "Communication");

        // The task is entered again the same way EnterGameplay does it, waiting for action
        // selection before the menu button is used.
        Call(screen, "ContinueToGameplayKBAM");
        Game.Pump(() => screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.ActionSelect, 600);
        Field<Button>(screen, "menuButton").onClick.Invoke();
        Field<Button>(controller.gameUI.GetElement<PauseScreen>(), "abortMissionButton").onClick.Invoke();
        Answer(controller, "Mission_Gameplay_AbortMission_Popup_Confirm");
        MissionSummary summary = SummaryShown(controller);
        Assert.Equal("Mission_Summary_Failure", Field<AutoLocalise>(summary, "missionStatusText").tag, ignoreCase: true);
        Continue(summary);
        Assert.Equal(Mission.EState.Failed, mission.missionState);
        // An aborted mission costs exactly the template's missionPenalty funds.
        Assert.Equal(funds - mission.template.missionPenalty.funds, agency.funds);
    }

    // A mission planned, built and launched, as the cheat plans it and the launch screen sends its success.
    static Mission LaunchedMission(Controller controller, string template)
    {
        Agency agency = controller.clientViewer.client.agency;
        Assert.True(controller.simulation.TryCheatMission(agency, template, false, out Mission mission));
        // The launch result is built by hand with an empty launch event and the Success state, as
        // the launch screen would report it.
        Assert.True(controller.clientViewer.client.Send(new NetMessages.MissionSucceedLaunch { agency = agency, missionGuid = mission.guid,
            launchResult = new Mission.LaunchResult { launchEvent = new Mission.LaunchResult.LaunchEvent(), state = Mission.LaunchResult.State.Success } }, true));
        return mission;
    }

    // Gameplay entered as a launch does; the task card is continued from as its key does.
    static MissionGameplayScreen EnterGameplay(Controller controller, Mission mission)
    {
        controller.clientViewer.EnterMissionGameplayContext(mission);
        MissionGameplayScreen screen = controller.gameUI.GetElement<MissionGameplayScreen>();
        // The screen keeps the last gameplay's mode until the fade sets this mission up.
        Game.Pump(() => screen.Mission?.guid == mission.guid && screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.TaskMessage, 600);
        // The private ContinueToGameplayKBAM is called by reflection in place of the key that
        // leaves the task card.
        Call(screen, "ContinueToGameplayKBAM");
        Game.Pump(() => screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.ActionSelect, 600);
        // Returns only once the modules' canvas group has faded in to at least 0.95 alpha.
        Game.Pump(() => Field<CanvasGroup>(screen, "modulesCanvasGroup").alpha >= 0.95f, 600);
        return screen;
    }

    // Accepts each action's result or event as it comes up, until the next turn's actions can be chosen.
    static void ResolveTurn(Controller controller, MissionGameplayScreen screen)
    {
        Game.Pump(() =>
        {
            // Each event popup that appears is ignored, and polling goes on until the screen
            // returns to action selection.
            if (Field<bool>(screen, "eventPopupActive")) Field<Button>(screen, "ignoreButton").onClick.Invoke();
            return screen.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.ActionSelect;
        }, 3000);
        // Waits briefly until either the complete-task button is active or no turns remain, so
        // callers can check either state.
        Game.Pump(() => Field<Button>(screen, "completeTaskButton").gameObject.activeSelf || screen.MissionSim.TurnRemaining == 0, 60);
    }

    static MissionSummary SummaryShown(Controller controller)
    {
        MissionSummary summary = controller.gameUI.GetElement<MissionSummary>();
        // Waits first for the UI to reach the summary state, then for its activeTween to clear, so
        // the returned summary's fields are settled.
        Game.Pump(() => controller.gameUI.state == controller.clientViewer.stateMissionSummary, 1200);
        Game.Pump(() => Field<object>(summary, "activeTween") == null, 3000);
        return summary;
    }

    // Continues from the summary (which sends the mission's result) until its fade has ended.
    static void Continue(MissionSummary summary)
    {
        Field<Button>(summary, "continueButton").onClick.Invoke();
        // Both the summary's cinematics cleanup and the screen blackout's tween must have finished
        // before the mission's state is read.
        Game.Pump(() => Field<bool>(summary, "cinematicsCleaned") && !Blackout.instance.TweenIsActive, 600);
    }

    // Clicks the option of the popup waiting behind the ownership popup, if the game asked (a warning can be turned off).
    static void Answer(Controller controller, string option)
    {
        // Scans the generic popups in the UI's waiting list and clicks the first active button
        // whose AutoLocalise tag matches the option, ignoring case. If nothing matches, it returns
        // without clicking, so a warning that was not raised is skipped.
        foreach (GenericPopupElement popup in Field<List<UIPopupElement>>(controller.gameUI, "waiting").OfType<GenericPopupElement>().ToList())
            foreach (Button button in popup.GetComponentsInChildren<Button>(true))
                if (button.gameObject.activeSelf && string.Equals(button.GetComponentInChildren<AutoLocalise>(true)?.tag, option, StringComparison.OrdinalIgnoreCase))
                {
                    button.onClick.Invoke();
                    return;
                }
    }

    static object Call(object owner, string name, params object[] args)
    {
        // Finds a public or non-public instance method by name only. A missing name makes
        // GetMethod return null and the call throw, and overloads sharing the name make the lookup
        // ambiguous.
        return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(owner, args);
    }
}
