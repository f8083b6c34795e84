/*
 * Plays turns of a new game to check how random events and payload completion notifications reach
 * the player through popups and screens. The first test jumps to the first era by cheat and ends
 * turns until an event that is not background is current. It then checks the event's queued popup
 * texts and buttons, clicks the last option, and recomputes from the event data the funds and
 * support it should leave. The second test creates two missions with one-turn payloads through
 * client messages and ends a turn. It then calls the viewer's notification steps directly and
 * clicks through both completion screens to the second mission's plan.
 */
using System.Collections.Generic;
using System.Linq;
using Valrovel;
using Valrovel.View;
using UnityEngine.UI;
using Xunit;

/// <summary>Random events and mission notifications, as the turns raise them.</summary>
public partial class GameTests
{
    [Fact]
    public void T7J_1_EventRaisedByTheTurnsIsAnsweredByItsOptionButton()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Universe universe = controller.simulation.universe;
        Agency agency = viewer.client.agency;
        // The player's events begin in the first era (reaching it is tested elsewhere).
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.StartEra1 }, true));
        // Up to 60 turns are ended one at a time. Each pump waits for the turn counter to move by
        // exactly one, and the loop stops as soon as any current event is not marked background.
        for (int i = 0; i < 60 && !universe.currentEvents.Any(e => !e.@event.background); i++)
        {
            int turn = universe.turn;
            viewer.EndTurn();
            Game.Pump(() => universe.turn == turn + 1);
        }
        // Assert.Single both picks the event and fails if more than one non-background event is
        // current at once.
        NetMessages.EventOccurance occurrence = Assert.Single(universe.currentEvents, e => !e.@event.background);
        Data.Event raised = occurrence.@event;
        // The event must concern the player's agency, since its effects are checked on that agency
        // below.
        Assert.Equal(agency, occurrence.context.agency1);

        // Its popup waits behind the ownership popup, with the event's own texts.
        EventPopupElement popup = null;
        // The lookup is retried every frame, keeping its last result, until the popup is queued.
        Game.Pump(() => (popup = QueuedPopup<EventPopupElement>(controller)) != null);
        Assert.Equal(Localisation.instance.Localise("Name_" + raised.id), Field<AutoLocalise>(popup, "titleText").text);
        // Comparing the lower-cased title with the lower-cased key catches a key shown in place of
        // its text, even one that differs only in case.
        Assert.NotEqual(("Name_" + raised.id).ToLowerInvariant(), Field<AutoLocalise>(popup, "titleText").text.ToLowerInvariant());
        Assert.Equal(Localisation.instance.Localise("Description_" + raised.id), Field<AutoLocalise>(popup, "descriptionText").text);
        EventPopupElement.ButtonTextBinding[] buttons = Field<EventPopupElement.ButtonTextBinding[]>(popup, "buttons");
        // Only as many buttons as the event has options are checked; each must be active and carry
        // its option's localised description.
        for (int i = 0; i < raised.options.Count; i++)
        {
            Assert.True(buttons[i].button.gameObject.activeSelf);
            Assert.Equal(Localisation.instance.Localise(raised.options[i].description), buttons[i].text.text);
            Assert.NotEqual(raised.options[i].description.ToLowerInvariant(), buttons[i].text.text.ToLowerInvariant());
        }

        // The last option's button applies what the event data says it does.
        int chosen = raised.options.Count - 1;
        // Funds, support and the turn are read before the click. The expected values below are
        // these old values plus each effect's first argument for the agency's era.
        int funds = agency.funds, support = agency.support, now = universe.turn;
        // A second agency in the event context means a diplomatic rating may change, so its points
        // are kept to check a worsening effect.
        Data.Diplomacy diplomacy = occurrence.context.agency2 != null ? controller.simulation.GetDiplomacy(occurrence.context) : null;
        int points = diplomacy?.statusPoints ?? 0;
        buttons[chosen].button.onClick.Invoke();
        Game.Pump(() => !controller.gameUI.IsProcessing);
        // Only four effect types are checked; any other type passes without a check. For example,
        // funds of 100 and an Add_Funds effect of 20 expect 120 after the click.
        foreach (Data.Event.Effect effect in raised.options[chosen].effects)
        {
            int value = effect.GetIntArgument(agency.era, 0);
            switch (effect.type)
            {
                case Data.Event.Effect.Type.Add_Funds: funds += value; break;
                case Data.Event.Effect.Type.Add_Support: support += value; break;
                case Data.Event.Effect.Type.Add_FundsIncome_ForXTurns:
                    // A timed income is matched by its value and by an end turn equal to the
                    // click's turn plus the effect's second argument; for example, turn 12 and 5
                    // turns give 17.
                    Assert.Contains(agency.fundsIncomes, i => i.value == value && i.endTurn == now + effect.GetIntArgument(agency.era, 1));
                    break;
                case Data.Event.Effect.Type.DiplomaticRating_Target_Worsen:
                    Assert.True(diplomacy.statusPoints < points);
                    break;
            }
        }
        Assert.Equal(funds, agency.funds);
        Assert.Equal(support, agency.support);

        // The event is answered: it is done with, and the turn can end again.
        Assert.DoesNotContain(occurrence, universe.currentEvents);
        Assert.Contains(universe.eventsHappened, e => e.@event == raised);
        // The answered popup must also have left the UI's private waiting queue.
        Assert.DoesNotContain(popup, Field<List<UIPopupElement>>(controller.gameUI, "waiting"));
        viewer.EndTurn();
        Game.Pump(() => universe.turn == now + 1);
    }

    [Fact]
    public void T7J_2_MissionNotificationsOfATurnLeadToTheirScreensInTurn()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Simulation simulation = controller.simulation;
        Universe universe = simulation.universe;
        Agency agency = viewer.client.agency;
        // Two missions whose payloads are built over the same turn (planning is tested elsewhere).
        Mission[] missions = new[] { "Artificial_Satellite", "Earth_Observation" }.Select(id =>
        {
            // Each mission gets a fresh guid, so it can be found again in the agency's missions
            // after the create message.
            string guid = System.Guid.NewGuid().ToString();
            Assert.True(viewer.client.Send(new NetMessages.MissionCreate { agency = agency, missionGuid = guid, templateInstance = new Data.MissionTemplateInstance(simulation.gamedata.missionTemplates.Single(t => t.id == id)) }, true));
            Mission mission = agency.missions.Single(m => m.guid == guid);
            // The build order is a copy of the template's default payload for the agency. A
            // remaining construction time of 1 is what makes both payloads complete when the next
            // turn ends.
            Assert.True(viewer.client.Send(new NetMessages.MissionPayloadBuildOrModify { agency = agency, missionGuid = guid, payload = mission.template.GetDefaultPayload(agency, agency.marsReadinessCurrent).Copy() }, true));
            Assert.Equal(1, mission.Payload.RemainingConstructionTime);
            return mission;
        }).ToArray();
        int turn = universe.turn;
        viewer.EndTurn();
        Game.Pump(() => universe.turn == turn + 1);
        // Assert.Equal compares sequences in order, so this turn's completion notifications must
        // follow the order the missions were created in, matched by payload guid.
        Assert.Equal(missions.Select(m => m.Payload.guid), agency.notifications.Where(n => n.type == Data.Notification.EType.PayloadComplete && n.turn == universe.turn).Select(n => n.lookupString));

        // The turn's own handling waits for every popup to close, and the ownership popup never
        // does: what follows that wait is called here.
        Assert.False(viewer.HasMissionNotifications());
        viewer.PreProcessMissionNotifications();
        Assert.True(viewer.ShowMissionNotifications());

        // The first payload's screen says a next notification follows, and its button shows it.
        ConstructionCompleteScreen screen = controller.gameUI.GetElement<ConstructionCompleteScreen>();
        Button next = Field<Button>(screen, "continueButton");
        // Each pump waits for the payload-complete state, the expected mission on the screen and
        // the end of the blackout fade, so the button is clicked only once the screen has settled.
        Game.Pump(() => controller.gameUI.state == viewer.statePayloadComplete && Field<Mission>(screen, "mission") == missions[0] && !Blackout.instance.TweenIsActive);
        Assert.Equal(Localisation.instance.Localise("ConstructionComplete_NextNotification"), Field<AutoLocalise>(screen, "continueText").text);
        next.onClick.Invoke();
        Game.Pump(() => controller.gameUI.state == viewer.statePayloadComplete && Field<Mission>(screen, "mission") == missions[1] && !Blackout.instance.TweenIsActive);
        // Once the second screen is shown, no notification is left pending.
        Assert.False(viewer.HasMissionNotifications());

        // The last one's button goes back to its mission's plan, on the payload.
        Assert.Equal(Localisation.instance.Localise("ConstructionComplete_ReportFooter_Payload"), Field<AutoLocalise>(screen, "continueText").text);
        next.onClick.Invoke();
        MissionPlanScreen plan = MissionControl.MissionPlan;
        // The null-conditional covers the frames before the plan screen has been given a mission;
        // the plan is matched by guid and must open on its payload step.
        Game.Pump(() => controller.gameUI.state == viewer.stateMissionControlPlannedMissions && Field<Mission>(plan, "mission")?.guid == missions[1].guid && plan.MissionPlanState == MissionPlanScreen.EState.Payload);
    }
}
