/*
 * Drives the title screen's new game flow through agency customisation and difficulty, the save
 * and load screens, and the debug menu's cheats. Tests set UI fields such as input text and
 * toggles directly and invoke button onClick handlers, then read the resulting agency, save info
 * or text rows. TitleScreenShown brings a booted controller back to the title screen when a game
 * is running, so a test can start from it. The customised agency is cleared at the end of the
 * first test because the screen keeps it for the next new game.
 */
using System.Linq;
using Valrovel;
using Valrovel.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>New game customisation, the load screen and the debug menu, through their screens.</summary>
public partial class GameTests
{
    [Fact]
    public void T7E_1_CustomisedNewGameReachesTheAgency()
    {
        Controller controller = TitleScreenShown();
        ClientViewer viewer = controller.clientViewer;
        controller.gameUI.GetElement<TitleScreen>().NewGame();
        // The new game screen is read only once its state is reached and the UI is idle.
        Game.Pump(() => controller.gameUI.state == viewer.stateNewGameScreen && !controller.gameUI.IsProcessing);
        NewGameScreen screen = controller.gameUI.GetElement<NewGameScreen>();
        Button continueButton = Field<Button>(screen, "continueButton");

        AgencySelect select = screen.GetScreenElement<AgencySelect>();
        // One tab on from the default agency is selected; the final check compares against
        // SelectedAgencyType, so no particular agency is assumed.
        select.NextAgencyTab();
        Field<Button>(select, "editButton").onClick.Invoke();
        CustomiseAgency customise = screen.GetScreenElement<CustomiseAgency>();
        CustomiseAgencyOverview overview = customise.GetSubScreenElement<CustomiseAgencyOverview>();

        // Name and icon on the appearance screen.
        overview.GetCustomiseAgencyButton<CustomiseAgencyAppearanceButton>().button.onClick.Invoke();
        CustomiseAgencyAppearance appearance = customise.GetSubScreenElement<CustomiseAgencyAppearance>();
        Field<TMP_InputField>(appearance, "textInput").text = "Orbital Works";
        Field<Toggle>(appearance, "iconsToggle").isOn = true;
        // The icon is found among the appearance toggles by its Id, and Single requires exactly
        // one match.
        CustomiseAgencyAppearanceSpriteToggle icon = appearance.GetComponentsInChildren<CustomiseAgencyAppearanceSpriteToggle>().Single(t => t.Id == "AgencyCustom1");
        Field<Toggle>(icon, "toggle").isOn = true;
        // Continue on the appearance screen must return to the overview.
        continueButton.onClick.Invoke();
        Assert.Equal(CustomiseAgency.EState.Overview, customise.SubState);

        // One more trait on the traits screen.
        overview.GetCustomiseAgencyButton<CustomiseAgencyTraitsButton>().button.onClick.Invoke();
        CustomiseAgencyTraits traits = customise.GetSubScreenElement<CustomiseAgencyTraits>();
        int owned = traits.AgencyTraitsTEMP.Count;
        // The first trait button is taken that is a trait, is valid and is not already owned, so
        // adding it must raise the count by one.
        AgencyTraitButton pick = traits.GetComponentsInChildren<AgencyTraitButton>().First(b => b.State == AgencyTraitButton.EState.Trait && b.Valid && !traits.AgencyTraitsTEMP.Contains(b.Trait));
        string trait = pick.Trait.id;
        Field<Button>(pick, "button").onClick.Invoke();
        Assert.Equal(owned + 1, traits.AgencyTraitsTEMP.Count);
        continueButton.onClick.Invoke();

        // The diplomacy entries sit on the overview: the overview's Continue goes on to difficulty.
        Assert.Null(overview.GetCustomiseAgencyButton<CustomiseAgencyDiplomacyButton>().button);
        // Continue from the overview must open the experience select.
        continueButton.onClick.Invoke();
        ExperienceSelect experience = screen.GetScreenElement<ExperienceSelect>();
        Assert.True(experience.IsActive);
        experience.NextExperienceTab();
        // One tab on from the default selection is Veteran, and the check at the end expects it to
        // give Hard resource difficulty.
        Assert.Equal(ExperienceSelect.Experience.Veteran, experience.selectedExperience);
        continueButton.onClick.Invoke();
        // Pump waits until the client exists and has an agency, which shows the game has started.
        Game.Pump(() => viewer.client?.agency != null);

        Agency agency = viewer.client.agency;
        Assert.Equal(select.SelectedAgencyType, agency.type);
        Assert.Equal("Orbital Works", agency.NameLocalised);
        Assert.Equal("AgencyCustom1", agency.customSpriteName);
        Assert.Contains(trait, agency.customAgencyTraits.Select(t => t.id));
        Assert.Equal(Data.EDifficulty.Hard, agency.initialResourceDifficulty);
        // The save info built for a normal save must carry the custom sprite name too.
        Assert.Equal("AgencyCustom1", viewer.GenerateSaveInfo(SaveType.Normal).customSprite);
        controller.gameUI.GetElement<SolarScreen>().EnterNavigateState();
        Game.Pump(() => !controller.gameUI.IsProcessing);
        // The screen keeps this customisation until the agency select is entered again, which
        // Game.NewGame skips: later tests start from the plain agency.
        customise.ClearCustomAgencyData();
    }

    [Fact]
    public void T7E_2_LoadScreenShowsSaveNameAndInfo()
    {
        Controller controller = Game.NewGame();
        // The first save keeps its generated info and no display name; the row checks later find
        // it by name.
        SaveInfo info = controller.clientViewer.GenerateSaveInfo(SaveType.Normal, true);
        SaveLoad.Outcome? outcome = null;
        // The callback stores the outcome, and the wait ends once it is set.
        controller.clientViewer.SaveGame(info, o => outcome = o);
        Game.Pump(() => outcome != null);
        // A save is named by the second it is made in: the player's next save comes a second later, with a name.
        System.Threading.Thread.Sleep(1000);
        // This second save is given a display name, so the overwrite check can look for "Moon
        // base".
        SaveInfo named = controller.clientViewer.GenerateSaveInfo(SaveType.Normal, true);
        named.displayName = "Moon base";
        outcome = null;
        controller.clientViewer.SaveGame(named, o => outcome = o);
        Game.Pump(() => outcome != null);
        System.Threading.Thread.Sleep(1000);
        // The save screen, as the pause screen opens it a second later: delete, as its key does, before a save is listed.
        LoadSaveGameScreen screen = controller.gameUI.GetElement<LoadSaveGameScreen>();
        screen.EnterSaveContext();
        // The screen's OnDelete handler runs by name right after the save context is entered.
        Call(screen, "OnDelete");
        // The named save is overwritten.
        Game.Pump(() => screen.GetComponentsInChildren<SavedGameItem>().Any(r => r.Info.Equals(named)) && !controller.gameUI.IsProcessing);
        screen.Select(named, false);
        Field<Button>(screen, "saveButton").onClick.Invoke();
        // The overwrite prompt is answered through the popup whose text uses this tag.
        Answer(controller, "load_save_button_overwrite");
        Game.Pump(() => !Field<bool>(screen, "saveInProgress"));
        // After the overwrite, the last known save is taken as the overwritten one, and its name
        // is used to find its row below.
        SaveInfo overwritten = Field<System.Collections.Generic.List<SaveInfo>>(screen, "knownSaves").Last();

        controller = TitleScreenShown();
        // The game started again reads the saves from their files.
        Saves.saveInfoLookup.Clear();
        controller.gameUI.GetElement<TitleScreen>().LoadGame();
        // Row finds the first, unnamed save by the name it was given.
        SavedGameItem Row() => screen.GetComponentsInChildren<SavedGameItem>().FirstOrDefault(r => r.Info.name == info.name);
        Game.Pump(() => Row() != null && !controller.gameUI.IsProcessing);
        Assert.Contains("Moon base", screen.GetComponentsInChildren<SavedGameItem>().Single(r => r.Info.name == overwritten.name).GetComponentsInChildren<TMP_Text>().Select(t => t.text));

        // The row: its game and save number, the agency and date, and the name made from its next mission.
        string[] row = Row().GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        // The slot label is built from the game count and the save number held in the first save's
        // info.
        Assert.Contains(Localisation.instance.Localise("Load_Save_Slot_Type_Normal", "gameNumber", info.count, "saveNumber", info.saveNumber), row);
        Assert.Contains(row, t => t.Contains(Localisation.instance.Localise("Agency_Default_Name_USA")));
        Assert.Contains(Localisation.instance.Localise("Load_Save_AutoGeneratedName_NextMissionNone"), row);
        screen.Select(Row().Info, false);
        SaveGameInfoElement panel = Field<SaveGameInfoElement>(screen, "infoElement");
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.Equal(Localisation.instance.Localise("Agency_Default_Name_USA"), Field<TextSetter>(panel, "agencyName").text);
        // No missions are completed, so the panel reads "0/" followed by the number of mission
        // templates.
        Assert.Equal("0/" + controller.GameData.missionTemplates.Length, Field<TextSetter>(panel, "completedMissions").text);
        // The localisation tags used here contain underscores, so no panel text may contain one.
        Assert.DoesNotContain(panel.GetComponentsInChildren<TMP_Text>(), t => t.text.Contains("_"));
    }

    [Fact]
    public void T7E_3_DebugMenuCheatsChangeTheUniverse()
    {
        Controller controller = Game.NewGame();
        Agency agency = controller.clientViewer.client.agency;
        DebugMenu menu = controller.debug;
        // The menu starts hidden, and the test hides it again at the end.
        Assert.False(menu.gameObject.activeSelf);

        // The editor's user shows the menu; each registered cheat is a button.
        menu.gameObject.SetActive(true);
        // Each cheat button is found by the text of its label, and Single requires exactly one
        // such button.
        Button Cheat(string name) => menu.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<TextSetter>().text == name);
        int funds = agency.funds;
        Cheat("Increase Funds").onClick.Invoke();
        Assert.True(agency.funds > funds);
        int support = agency.support;
        Cheat("Increase Support").onClick.Invoke();
        Assert.True(agency.support > support);
        menu.gameObject.SetActive(false);
    }

    static Controller TitleScreenShown()
    {
        // Boot returns a controller; when a client exists or another state is shown, the viewer
        // goes back to the title.
        Controller controller = Game.Boot();
        ClientViewer viewer = controller.clientViewer;
        if (viewer.client != null || controller.gameUI.state != viewer.stateTitleScreen)
        {
            viewer.EnterTitleContext();
            // The wait holds until the client is gone and the title state is reached; the engine
            // then runs 120 more steps before the controller is returned.
            Game.Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);
            for (int i = 0; i < 120; i++)
                Engine.Step();
        }
        return controller;
    }
}
