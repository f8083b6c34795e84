/*
 * Drives a freshly started game through its user interface to check the diplomacy screen and the
 * solar view's event log and timeline. Each test begins with Game.NewGame, so it starts on a new
 * game in the solar view. The first test reaches the first era and a finished mission by cheats,
 * opens the diplomacy screen from the HUD sidebar, checks every rival's tab and proposes a joint
 * mission through its confirmation popup. The second ends turns while listening to
 * GameEventLog.OnEventExpired, then compares the collected entries with the history list and the
 * timeline date.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Valrovel;
using Valrovel.Control;
using Valrovel.View;
using Xunit;

/// <summary>The diplomacy screen; the solar view's event log and timeline.</summary>
public partial class GameTests
{
    [Fact]
    public void T7K_1_DiplomacyScreenShowsEachRivalAndAJointMissionProposedThereIsRequested()
    {
        Controller controller = Game.NewGame();
        ClientViewer viewer = controller.clientViewer;
        Simulation simulation = controller.simulation;
        Agency agency = viewer.client.agency;
        // A proposal needs a joint-capable milestone done in the agency's era (eras and missions
        // are tested elsewhere: the cheats reach that state).
        Assert.True(viewer.client.Send(new NetMessages.AgencyCheat { agency = agency, cheat = Simulation.Cheat.StartEra1 }, true));
        Assert.True(simulation.TryCheatMission(agency, "Artificial_Satellite", true));

        // The screen is opened through the sidebar button's click handler, as a player's click
        // would. The pump waits until the UI has entered the diplomacy state and finished
        // processing before the screen is read.
        Field<SidebarOption>(controller.gameUI.GetElement<HUDScreenSelect>(), "diplomacyOption").Button.onClick.Invoke();
        Game.Pump(() => controller.gameUI.state == viewer.stateDiplomacy && !controller.gameUI.IsProcessing);
        DiplomacyScreen screen = controller.gameUI.GetElement<DiplomacyScreen>();
        DiplomacyAgencyDetails details = Field<DiplomacyAgencyDetails>(screen, "agencyDetails");
        // The details panel is shared by all tabs, so its texts are read through this local
        // function only after the wanted rival's tab has been clicked.
        string Text(string field) => Field<TextSetter>(details, field).text;

        // One tab a rival; each shows the rival's own name and its standing with the player.
        List<DiplomacyAgencyTab> tabs = screen.GetComponentsInChildren<DiplomacyAgencyTab>(false).ToList();
        // Both sides are sorted by agency type so tab order does not matter. Every agency except
        // the player's must have exactly one tab, and no other tab may exist.
        Assert.Equal(simulation.universe.agencies.Where(a => a != agency).OrderBy(a => a.type), tabs.Select(t => Field<Agency>(t, "agency")).OrderBy(a => a.type));
        foreach (DiplomacyAgencyTab tab in tabs)
        {
            Click(tab.Tab);
            Agency rival = Field<Agency>(tab, "agency");
            Data.Diplomacy diplomacy = simulation.GetDiplomacy(agency.type, rival.type);
            Assert.True(details.gameObject.activeInHierarchy);
            // The key is built from the current diplomacy status and filled with the rival's
            // localised name as its 'agency' parameter, so the test follows whatever status the
            // new game gives.
            Assert.Equal(Localisation.instance.Localise("Diplomacy_Agency_Status_Description_" + diplomacy.status, "agency", rival.NameLocalised), Text("diplomacyStatusDescriptionText"));
            Assert.Contains(rival.NameLocalised, Text("diplomacyStatusDescriptionText"));
            Assert.Contains(Localisation.instance.Localise("Diplomacy_Agency_Status_" + diplomacy.status), Text("diplomacyStatusText"));
            // Texts, not keys.
            Assert.DoesNotContain("_", Text("diplomacyStatusDescriptionText") + Text("diplomacyStatusText"));
            // The bar's value text must be the raw status points in their default ToString form.
            Assert.Equal(diplomacy.statusPoints.ToString(), Field<TextSetter>(Field<DiplomacyBar>(details, "diplomacyBar"), "valueText").text);
        }

        // A joint mission proposed to the rival shown, confirmed in the popup the button opens.
        Agency partner = Field<Agency>(tabs[0], "agency");
        // The loop left the panel on the last tab, so the first tab is clicked again to show the
        // partner before proposing.
        Click(tabs[0].Tab);
        Button propose = details.proposeJoinMissionButton.Button;
        Assert.True(propose.interactable);
        Click(propose);
        GenericPopupElement popup = QueuedPopup<GenericPopupElement>(controller);
        Assert.Equal("prompt_proposejointmission_popup_1_title", Field<AutoLocalise>(popup, "titleText").tag);
        // The popup's second button is treated as the confirmation; after its click exactly one
        // joint mission request must exist.
        Field<Button[]>(popup, "buttons")[1].onClick.Invoke();

        Data.RequestMissionData request = agency.jointMissionRequests.Single();
        Assert.True(request.templateInstance.isJointMission);
        Assert.Same(partner, request.templateInstance.jointMission.friendlyAgency);
        Data.Rules rules = simulation.gamedata.rules;
        float budget = request.templateInstance.template.jointMissionPaymentPercentage;
        float effect = simulation.GetDiplomacyEffectPercentage(agency, partner, simulation.GetDiplomacy(agency, partner).status, Data.Rules.DiplomaticEffects.EffectType.JointMissionBudget);
        // The partner's contribution must lie within the template's payment percentage spread by
        // the rules' funding fluctuation, shifted by the diplomacy effect, with 1e-4 of slack for
        // float rounding. For example, a budget of 50, fluctuation 0.2 and effect 5 allow 45 to
        // 65.
        Assert.InRange(request.templateInstance.jointMission.otherAgencyContribution,
            budget * (1 - rules.diplomacyFundingFluctuation) + effect - 1e-4f, budget * (1 + rules.diplomacyFundingFluctuation) + effect + 1e-4f);
        // The next proposal waits out the rules' blocked turns.
        Assert.Equal(simulation.universe.turn, agency.previousJointPromptTurn);
        Assert.False(propose.interactable);
        // The locked text carries the rules' full blocked-turn count as its 'turns' parameter,
        // since no turn has passed since the proposal.
        Assert.Equal(Localisation.instance.Localise("Button_ProposeJointMission_Locked_AlreadyProposed", "turns", rules.jointMissionPromptTurnsBlocked), Text("proposeJoinMissionText"));
    }

    [Fact]
    public void T7K_2_TurnEntriesShowInTheEventLogAndTheTimelineShowsTheNewDate()
    {
        Controller controller = Game.NewGame();
        Universe universe = controller.simulation.universe;
        HUDEventsLog log = controller.gameUI.GetElement<HUDEventsLog>();
        TextSetter date = controller.gameUI.GetElement<HUDTimelineElement>().dateText;
        // Before any turn ends, the timeline already shows the start turn's date in the game
        // data's format; the text is kept to prove below that it changed.
        Assert.Equal(Data.instance.FormatDate(universe.turn), date.text);
        string start = date.text;

        // Turns end until the rivals' moves (their missions scheduled, ...) make log entries.
        var occurred = new List<GameEventLog.GameEvent>();
        // The handler is attached to a static event, so it is removed in finally; otherwise later
        // tests in the same run would keep adding to this list.
        GameEventLog.EventExpired collect = e => occurred.Add(e);
        GameEventLog.OnEventExpired += collect;
        try
        {
            // At most six turns are ended, stopping as soon as an expired entry without a mission
            // rank lookup is seen; only those entries are checked in the history below.
            for (int i = 0; i < 6 && !occurred.Any(e => e.MissionIdRankLookup == null); i++)
                EndTurnAnsweringEvents(controller);
        }
        finally { GameEventLog.OnEventExpired -= collect; }
        // If six turns bring no such entry, the test fails here rather than in the history checks.
        Assert.Contains(occurred, e => e.MissionIdRankLookup == null);

        // The timeline shows the date of the turn reached.
        Assert.Equal(Data.instance.FormatDate(universe.turn), date.text);
        // The list starts empty, so the loop always ends at least one turn and the date must
        // differ from the start.
        Assert.NotEqual(start, date.text);

        // The history, opened with its toggle, lists each entry under its month with its own text.
        HUDEventOccurredGroup[] Groups() => log.GetComponentsInChildren<HUDEventOccurredGroup>(false);
        // Before the toggle is set, no month group is active in the log, so the groups found
        // afterwards come from opening the history.
        Assert.Empty(Groups());
        Field<Toggle>(log, "historyToggle").isOn = true;
        Assert.True(log.HistoryActive);
        foreach (GameEventLog.GameEvent entry in occurred.Where(e => e.MissionIdRankLookup == null))
        {
            // Exactly one group must match each entry's turn, and its heading is that turn's
            // formatted date.
            HUDEventOccurredGroup group = Groups().Single(g => g.Turn == entry.Turn);
            Assert.Equal(Data.instance.FormatDate(entry.Turn), group.autoLocalise.text);
            HUDEventOccurred shown = group.GetComponentsInChildren<HUDEventOccurred>(false).Single(o => o.GameEvent == entry);
            string text = Field<AutoLocalise>(shown, "eventText").text;
            // The shown text is the entry's tag with '_Complete' appended, localised with the
            // entry's own values.
            Assert.Equal(Localisation.instance.Localise(entry.Tag + "_Complete", entry.Values), text);
            Assert.DoesNotContain("_", text);
        }
    }
}
