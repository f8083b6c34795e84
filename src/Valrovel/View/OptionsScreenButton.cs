/*
 * Options entry that runs an action on click or Confirm, with an optional restore-default action.
 * It holds no value, so the record, restore-previous and change-check members do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
  public class OptionsScreenButton : OptionsScreenInteractable
  {
    [SpaceAttribute]
    [SerializeField]
    private Button button = null;
    [SerializeField]
    private GameObject externalLinkGameObject = null;
    private Action action;
    private Action restoreAction;

    public OptionsScreenButton Setup(Action action, bool isExternalLink = false)
    {
      this.action = action;
      externalLinkGameObject.SetActive(isExternalLink);
      // Each Setup call adds another click listener bound to that call's action, while Confirm
      // runs only the most recent action.
      button.onClick.AddListener(() => action());
      return this;
    }

    public override void Confirm()
    {
      action?.Invoke();
    }

    public OptionsScreenButton SetRestoreDefault(Action action)
    {
      restoreAction = action;
      return this;
    }

    public override void RestoreDefault()
    {
      restoreAction?.Invoke();
    }

    public override void RecordPrevious()
    {
    }

    public override void RestorePrevious()
    {
    }

    public override bool HasChanged()
    {
      return false;
    }
  }
}
