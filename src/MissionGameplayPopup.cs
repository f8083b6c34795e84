/*
 * Fills a reusable popup with a localised title and message, an optional toggle and a list of
 * buttons, binding each button and the toggle to a UI input action as well as to clicks. Buttons
 * come from a pooler that is built from a hidden template on first use. Every button press runs
 * its action and then closes the popup, which clears the buttons and the toggle listener. Each
 * setup clears earlier input actions so the new bindings replace them.
 */
using System;
using System.Collections.Generic;
using Valrovel.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MissionGameplayPopup : UIPopupElement
{
	[SerializeField]
	private Transform root;

	[SerializeField]
	private AutoLocalise title;

	[SerializeField]
	private AutoLocalise message;

	[SerializeField]
	private Transform toggleParent;

	[SerializeField]
	private Toggle toggle;

	[SerializeField]
	private AutoLocalise toggleText;

	[SerializeField]
	private AstroActionGlyph toggleGlyph;

	[SerializeField]
	private Transform buttonParent;

	[SerializeField]
	private MissionGameplayPopupButton buttonTemplate;

	private MonoBehaviourPooler<MissionGameplayPopup.ButtonData, MissionGameplayPopupButton> buttonPooler;

	public string Title
	{
		set
		{
			this.title.tag = value;
		}
	}

	public string Message
	{
		set
		{
			this.message.tag = value;
		}
	}

	public void SetupPopup(string titleTag, string messageTag, List<MissionGameplayPopup.ButtonData> buttons = null, MissionGameplayPopup.ToggleData toggle = null, params object[] messageVariables)
	{
		// Actions from the previous setup are cleared before the toggle and buttons bind theirs. A
		// null toggle hides the toggle row.
		base.name = "Popup: " + titleTag;
		this.title.tag = titleTag;
		this.message.variables.Set(messageVariables);
		this.message.tag = messageTag;
		base.ClearActions();
		if (toggle != null)
		{
			this.SetToggle(toggle.textTag, toggle.actionOnToggle, toggle.uiAction);
		}
		else
		{
			this.toggleParent.gameObject.SetActive(false);
		}
		if (buttons != null)
		{
			this.SetButtons(buttons);
		}
	}

	public void SetButtons(List<MissionGameplayPopup.ButtonData> buttons)
	{
		// The template stays hidden so that only pooled copies are shown.
		this.buttonTemplate.gameObject.SetActive(false);
		this.buttonPooler = this.buttonPooler ?? new MonoBehaviourPooler<MissionGameplayPopup.ButtonData, MissionGameplayPopupButton>(this.buttonTemplate, this.buttonParent, null, null);
		this.buttonPooler.Clear();
		this.buttonPooler.SetActive(buttons, false);
		this.buttonPooler.MapActive(new MonoBehaviourPooler<MissionGameplayPopup.ButtonData, MissionGameplayPopupButton>.Process(this.SetButton));
	}

	private void SetButton(MissionGameplayPopup.ButtonData buttonData, MissionGameplayPopupButton element)
	{
		element.name = "Button: " + buttonData.textTag;
		element.Text = buttonData.textTag;
		// Pooled buttons are reused, so the old click listener is removed before this one is
		// bound.
		element.Button.onClick.RemoveAllListeners();
		element.Button.onClick.AddListener(delegate()
		{
			if (buttonData.action != null)
			{
				buttonData.action();
			}
			this.ClosePopup();
		});
		element.Glyph.action = buttonData.uiAction.ToString();
		element.Glyph.Refresh();
		// The input action simply invokes the click, so pressing it behaves exactly like clicking
		// the button.
		base.SetAction(buttonData.uiAction, delegate()
		{
			element.Button.onClick.Invoke();
		});
	}

	protected override void OnAnimatorInitialised()
	{
		base.OnAnimatorInitialised();
		// Glyphs are refreshed once the animator is ready. The pooler exists only after SetButtons
		// has run.
		if (this.buttonPooler != null)
		{
			this.buttonPooler.MapActive(new MonoBehaviourPooler<MissionGameplayPopup.ButtonData, MissionGameplayPopupButton>.Process(this.RefreshButtonGlyphs));
		}
		this.toggleGlyph.Refresh();
	}

	private void RefreshButtonGlyphs(MissionGameplayPopup.ButtonData buttonData, MissionGameplayPopupButton element)
	{
		element.Glyph.Refresh();
	}

	public void SetToggle(string messageTag, Action<bool> actionOnToggle, UIAction uiAction)
	{
		this.toggle.isOn = false;
		this.toggleText.tag = messageTag;
		this.toggle.onValueChanged.RemoveAllListeners();
		this.toggle.onValueChanged.AddListener(delegate(bool x)
		{
			actionOnToggle(x);
		});
		this.toggleParent.gameObject.SetActive(true);
		this.toggleGlyph.action = uiAction.ToString();
		this.toggleGlyph.Refresh();
		// The input action flips the toggle, which raises onValueChanged and so calls
		// actionOnToggle with the new state.
		base.SetAction(uiAction, delegate()
		{
			this.toggle.isOn = !this.toggle.isOn;
		});
	}

	private void ClosePopup()
	{
		this.buttonPooler.Clear();
		this.toggle.onValueChanged.RemoveAllListeners();
		this.toggleParent.gameObject.SetActive(false);
		base.Close(true, null);
	}

	public class ButtonData
	{
		public string textTag;

		public Action action;

		public UIAction uiAction;
	}

	public class ToggleData
	{
		public string textTag;

		public Action<bool> actionOnToggle;

		public UIAction uiAction;
	}
}
