using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Valrovel;
using Valrovel.View;
using Xunit;

/// <summary>The scenes' own data: the launch cinematics' bindings, the solar system's planet objects.</summary>
public partial class GameTests
{
    [Fact]
    public void T7B_1_LaunchFromTheLaunchDayScreenReachesItsOutcome()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        // A planned, built mission for this turn, as the game's own cheat makes it (planning is tested elsewhere).
        Assert.True(controller.simulation.TryCheatMission(agency, "Artificial_Satellite", false, out Mission mission));

        viewer.EnterMissionReadyContext(mission);
        LaunchDayScreen day = controller.gameUI.GetElement<LaunchDayScreen>();
        // The weather roll is the next draw: this seed rolls the top of its range, +10.
        Random.InitState(81);
        Field<Button>(day, "continueButton").onClick.Invoke();
        // A skip pressed while the launch fades in does not undo the launch.
        Call(day, "DismissOrSkip");

        // The intro cinematic ends by itself; inspection shows the launch conditions and events.
        LaunchEventsScreen events = controller.gameUI.GetElement<LaunchEventsScreen>();
        Button next = Field<Button>(events, "continueButton");
        void Reach(LaunchEventsScreen.Mode mode) => Game.Pump(() => ModeOf(events) == (int)mode && Field<Tween>(events, "activeTween") == null, 5000, mode.ToString());
        Reach(LaunchEventsScreen.Mode.LaunchInspection);
        Assert.Equal("LaunchConditions_Excellent", Field<AutoLocalise>(events, "conditionsText").tag, ignoreCase: true);
        string selected = Field<string>(events, "selectedEventId");
        Assert.NotNull(selected);

        // Countdown, launch cinematic, report, part levelling, then the outcome.
        next.onClick.Invoke();
        Reach(LaunchEventsScreen.Mode.LaunchReport);
        next.onClick.Invoke();
        Reach(LaunchEventsScreen.Mode.LaunchPartLevelling);
        next.onClick.Invoke();

        // The launch goes on to its resting screen: gameplay's task card for a success, the summary otherwise.
        Mission.LaunchResult result = agency.missions.Single(m => m.guid == mission.guid).launchResult;
        if (result.state == Mission.LaunchResult.State.Success)
        {
            MissionGameplayScreen gameplay = controller.gameUI.GetElement<MissionGameplayScreen>();
            Game.Pump(() => gameplay.GetMode<MissionGameplayScreen.Mode>() == MissionGameplayScreen.Mode.TaskMessage && !controller.gameUI.IsProcessing, 5000);
        }
        else
            SummaryShown(controller);
        Mission.LaunchResult.LaunchEvent.Type type = controller.simulation.GetLaunchEvent(selected).type;
        bool lost = type == Mission.LaunchResult.LaunchEvent.Type.LoseRocket || type == Mission.LaunchResult.LaunchEvent.Type.LoseRocketAndCrew;
        Assert.Equal(selected, result.launchEvent.id);
        Assert.Equal(lost ? Mission.LaunchResult.State.Failure : Mission.LaunchResult.State.Success, result.state);
    }

    [Fact]
    public void T7B_2_EarthSelectedInTheSolarViewOpensItsMissionsAndALaunchDrawsItsPath()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Agency agency = viewer.client.agency;
        SolarSystemScene scene = controller.scenes.GetController<SolarSystemScene>();

        // The Moon is locked in the first era; Earth opens mission select for Earth.
        scene.SetPlanetSelected(Data.PlanetaryBody.Moon);
        Assert.NotEqual(Data.PlanetaryBody.Moon, MissionControl.PlanetaryBody);
        scene.SetPlanetSelected(Data.PlanetaryBody.Earth);
        Game.Pump(() => controller.gameUI.state == viewer.stateMissionControlMissionSelect);
        Assert.Equal(Data.PlanetaryBody.Earth, MissionControl.PlanetaryBody);

        // A launch (as the launch events screen sends it) draws the mission's path from Earth.
        Assert.True(controller.simulation.TryCheatMission(agency, "Lunar_Flyby", false, out Mission mission));
        var errors = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            Assert.True(viewer.client.Send(new NetMessages.MissionSucceedLaunch
            {
                agency = agency,
                missionGuid = mission.guid,
                launchResult = new Mission.LaunchResult { launchEvent = controller.simulation.gamedata.launchEvents[0], state = Mission.LaunchResult.State.Success }
            }, true));
            for (int i = 0; i < 60; i++) Engine.Step();
        }
        finally { Application.logMessageReceived -= log; }

        Assert.Empty(errors);
        MissionPath path = Field<Dictionary<Mission, MissionPath>>(scene, "missionPaths").Single(p => p.Key.guid == mission.guid).Value;
        Assert.True(path.Path.ControlPointCount > 3);
    }

    static int ModeOf(object element)
    {
        return (int)element.GetType().GetProperty("mode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(element);
    }
}
