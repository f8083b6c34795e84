/*
 * Shows a localised popup with a pooled set of buttons. SetupPopup sets the title and message,
 * clears earlier input actions and optionally calls SetButtons. For each button, SetButton wires
 * the click, a glyph and an input action onto one shared path that runs the optional callback and
 * then closes the popup. stateController must be assigned before the buttons are set, because it
 * is handed to every glyph.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine;
using UnityEngine.UI;


public class XboxAccountPopup : UIPopupElement
{
    [SerializeField]
    private Transform root;

    [SerializeField]
    private AutoLocalise title;

    [SerializeField]
    private AutoLocalise message;

    [SerializeField]
    private Transform buttonParent;

    [SerializeField]
    private XboxAccountPopupButton buttonTemplate;

    internal UIStateController stateController;
    
    private MonoBehaviourPooler<ButtonData, XboxAccountPopupButton> buttonPooler;

    public string Title
    {
        set { title.tag = value; }
    }

    public string Message
    {
        set { message.tag = value; }
    }

    public void SetupPopup(string titleTag, string messageTag, List<ButtonData> buttons = null, params object[] messageVariables)
    {
        Debug.Log("SETTING UP THE POPUP!");
        this.name = "Popup: " + titleTag;
        title.tag = titleTag;
        message.variables.Set(messageVariables);
        message.tag = messageTag;
        ClearActions();
        if (buttons != null)
        {
            SetButtons(buttons);
        }
    }

    public void SetButtons(List<ButtonData> buttons)
    {
        // The template only serves as the source for pooled copies, so it is kept hidden.
        buttonTemplate.gameObject.SetActive(false);
        // The pooler is created on first use and reused afterwards.
        buttonPooler = buttonPooler ?? new MonoBehaviourPooler<ButtonData, XboxAccountPopupButton>(buttonTemplate, buttonParent);
        buttonPooler.Clear();
        buttonPooler.SetActive(buttons, false);
        buttonPooler.MapActive(SetButton);
    }

    private void SetButton(ButtonData buttonData, XboxAccountPopupButton element)
    {
        element.name = "Button: " + buttonData.textTag;
        element.Text = buttonData.textTag;
        // Pooled buttons are reused, so earlier listeners are removed to stop old actions from
        // firing.
        element.Button.onClick.RemoveAllListeners();
        element.Button.onClick.AddListener(() =>
        {
            if (buttonData.action != null)
            {
                buttonData.action();
            }

            ClosePopup();
        });
        
        element.Glyph.SetUIStateController(stateController);
        element.Glyph.action = buttonData.uiAction.ToString();
        element.Glyph.Refresh();

        // The input action triggers the same click, so pressing the mapped control and clicking
        // behave the same way.
        SetAction(buttonData.uiAction, () =>
        {
            element.Button.onClick.Invoke();
        });
    }

    /// <summary>
    /// Glyphs are refreshed again once the animator is ready, if SetButtons has run
    /// first.
    /// </summary>
    protected override void OnAnimatorInitialised()
    {
        base.OnAnimatorInitialised();

        if (buttonPooler != null)
        {
            buttonPooler.MapActive(RefreshButtonGlyphs);
        }
    }

    private void RefreshButtonGlyphs(ButtonData buttonData, XboxAccountPopupButton element)
    {
        element.Glyph.Refresh();
    }

    private void ClosePopup()
    {
        // The pooler is cleared before closing so the buttons are released for the next SetButtons
        // call.
        buttonPooler.Clear();
        Close(true);
    }

    /// <summary>
    /// action may be null, in which case the button only closes the popup.
    /// </summary>
    public class ButtonData
    {
        public string textTag;
        public Action action;
        public UIAction uiAction;
    }
}
