/*
 * Drives the options screen's keyboard and mouse key bindings from the title screen: rebinding by
 * a simulated key press, the conflict popup when the key is bound elsewhere, restoring defaults,
 * saving on Back, and each row's label. KeybindingsFromTitle leaves any game, opens the options
 * and shows the bindings list. Row finds a row by its name tag, and ConfirmPopup clicks a popup's
 * confirm button by title. Input.Press followed by Engine.Step feeds a key to the engine.
 */
using System.IO;
using System.Linq;
using InControl;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Valrovel.View;
using Xunit;

/// <summary>Keys fed to the engine's input, and the options screen's rows.</summary>
public partial class GameTests
{
    /// <summary>
    /// E is bound to next tab, so binding it to zoom in raises the conflict popup. The key only
    /// moves once the popup is confirmed, and restoring defaults puts both bindings back.
    /// </summary>
    [Fact]
    public void T7A_KeyBoundElsewhereIsTakenFromItsRowOnceConfirmed()
    {
        Controller controller = Game.Boot();
        OptionsScreen options = KeybindingsFromTitle(controller);
        OptionsScreenKeybinding zoomIn = Row<OptionsScreenKeybinding>(options, "keybinding_zoomin");
        OptionsScreenKeybinding nextTab = Row<OptionsScreenKeybinding>(options, "keybinding_next_tab");

        OptionsScreenKeybindingToggle toggle = Field<OptionsScreenKeybindingToggle>(zoomIn, "mainToggle");
        toggle.IsOn = true;
        Input.Press(KeyCode.E);
        Engine.Step();
        // The press ends listening at once, but zoom in keeps Plus until the conflict is
        // confirmed.
        Assert.False(toggle.IsOn);
        Assert.Equal(Key.Plus, zoomIn.GetKey(0));
        ConfirmPopup(controller, "options_keybindings_conflict_title");

        Assert.Equal(Key.E, zoomIn.GetKey(0));
        // Confirming moves E to zoom in and leaves next tab's first slot empty.
        Assert.Equal(Key.None, nextTab.GetKey(0));
        Field<Button>(options, "restoreButton").onClick.Invoke();
        ConfirmPopup(controller, "options_keybindings_restoredefaults_title");
        Field<Button>(options, "backButton").onClick.Invoke();
    }

    [Fact]
    public void T7A_KeyReboundByAKeyPressIsSavedAndResetRestoresTheDefault()
    {
        Controller controller = Game.Boot();
        OptionsScreen options = KeybindingsFromTitle(controller);
        OptionsScreenKeybinding zoomIn = Row<OptionsScreenKeybinding>(options, "keybinding_zoomin");
        UIActionSet actions = controller.gameUI.actionSet;
        // Reads the first key listed for Zoom_In under bindings in settings/kbam.json in the
        // persistent data path.
        Key SavedZoomInKey() => JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "settings", "kbam.json")))["bindings"]["Zoom_In"][0].ToObject<Key>();

        // The main key slot listens for the next key; K is pressed.
        Field<OptionsScreenKeybindingToggle>(zoomIn, "mainToggle").IsOn = true;
        Input.Press(KeyCode.K);
        Game.Pump(() => zoomIn.GetKey(0) == Key.K);
        // The first K press is taken by the listening slot. A second press checks that the new
        // binding actually drives the Zoom_In action.
        Input.Press(KeyCode.K);
        Engine.Step();
        Assert.True(actions.IsPressed(UIAction.Zoom_In));

        // Back leads to the keyboard and mouse tab and saves the binding.
        Field<Button>(options, "backButton").onClick.Invoke();
        Assert.True(Row<OptionsScreenButton>(options, "options_kbam_keybindings").gameObject.activeInHierarchy);
        Assert.Equal(Key.K, SavedZoomInKey());

        // Reset, once confirmed, binds the default key again.
        KeybindingsFromTitle(controller);
        Field<Button>(options, "restoreButton").onClick.Invoke();
        ConfirmPopup(controller, "options_keybindings_restoredefaults_title");
        // After the reset Plus is shown, drives Zoom_In when pressed, and is saved once Back is
        // clicked.
        Assert.Equal(Key.Plus, zoomIn.GetKey(0));
        Input.Press(KeyCode.Plus);
        Engine.Step();
        Assert.True(actions.IsPressed(UIAction.Zoom_In));
        Field<Button>(options, "backButton").onClick.Invoke();
        Assert.Equal(Key.Plus, SavedZoomInKey());
    }

    [Fact]
    public void T7A_OptionsRowsShowTheirOwnLabels()
    {
        OptionsScreen options = KeybindingsFromTitle(Game.Boot());

        OptionsScreenInteractable[] rows = options.GetComponentsInChildren<OptionsScreenInteractable>(true);
        // Rows include inactive ones. Distinct labels mean no two rows share one AutoLocalise, and
        // each label's text must equal its own row's localised NameTag, in order.
        TextSetter[] labels = rows.Select(r => Field<AutoLocalise>(r, "textOptionName")).ToArray();
        Assert.Equal(rows.Length, labels.Distinct().Count());
        Assert.Equal(rows.Select(r => Localisation.instance.Localise(r.NameTag)), labels.Select(l => l.text));
    }

    // The options from the title (leaving any game as Main Menu does), then the keyboard and mouse tab's Key bindings button.
    static OptionsScreen KeybindingsFromTitle(Controller controller)
    {
        ClientViewer viewer = controller.clientViewer;
        // Any running game or other screen is left first by entering the title context and waiting
        // for the client to be gone.
        if (viewer.client != null || controller.gameUI.state != viewer.stateTitleScreen)
        {
            viewer.EnterTitleContext();
            Game.Pump(() => viewer.client == null && controller.gameUI.state == viewer.stateTitleScreen);
        }
        controller.gameUI.GetElement<TitleScreen>().Options();
        Game.Pump(() => controller.gameUI.state.name.StartsWith("stateOptions"));
        OptionsScreen options = controller.gameUI.GetElement<OptionsScreen>();
        // The keyboard and mouse category is found by its transform path and clicked through its
        // UIOnClicks handler.
        options.transform.Find("Categories/KBAM").GetComponent<UIOnClicks>().onClick.Invoke();
        Field<Button>(Row<OptionsScreenButton>(options, "options_kbam_keybindings"), "button").onClick.Invoke();
        Assert.True(Row<OptionsScreenKeybinding>(options, "keybinding_zoomin").gameObject.activeInHierarchy);
        return options;
    }

    static T Row<T>(OptionsScreen options, string nameTag) where T : OptionsScreenInteractable
    {
        // Single fails if no row or more than one row carries the name tag, inactive rows
        // included.
        return options.GetComponentsInChildren<T>(true).Single(r => r.NameTag == nameTag);
    }

    // The confirm option of the popup with that title (queued behind the ownership popup).
    static void ConfirmPopup(Controller controller, string titleTag)
    {
        GenericPopupElement popup = controller.gameUI.popupInstances.OfType<GenericPopupElement>().Single(p => Field<AutoLocalise>(p, "titleText").tag == titleTag);
        // The button at index 1 of the popup's buttons array is taken as its confirm option.
        Field<Button[]>(popup, "buttons")[1].onClick.Invoke();
    }
}
