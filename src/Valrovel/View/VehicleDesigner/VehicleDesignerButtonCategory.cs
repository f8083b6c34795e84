/*
 * A category button in the vehicle designer that shows one or two lines of text, a warning or
 * locked icon and a colour state. Through IDataBinding it exposes a bound contractor, agency,
 * payload or vehicle to tooltip lookups. Clicks pass through the listener added in Awake to the
 * action from SetAction unless the button is locked. Pointer enter calls the interaction from
 * SetInteraction with this button. Callers fill the data fields and actions; the class only stores
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
  using Tutorial.Tooltips;
  using static Valrovel.Data;

  [RequireComponent(typeof(Button))]
  public class VehicleDesignerButtonCategory : VehicleDesignerButtonBase, IPointerEnterHandler, IDataBinding<Contractor>, IDataBinding<Agency>, IDataBinding<Payload>, IDataBinding<Vehicle>
  {
    [Header("Button")]
    [SerializeField]
    protected Button button = null;

    [Header("Text")]
    [SerializeField]
    private TextSetter primaryText = null;
    [SerializeField]
    private TextSetter secondaryText = null;
    [SerializeField]
    private LocalisationVariables variables = null;

    [Header("State")]
    [SerializeField]
    private ScriptableColorBlock defaultBlock = null;
    [SerializeField]
    private ScriptableColorBlock warningBlock = null;
    [SerializeField]
    private ScriptableColorBlock invalidBlock = null;
    [SerializeField]
    private WarningIcon warningIcon = null;

    [Header("Icons")]
    [SerializeField]
    private GameObject lockedIcon = null;

    /// <summary>
    /// The public setter changes the flag without touching the icon; SetLocked updates both.
    /// </summary>
    public bool IsLocked { get; set; }
    public VehicleDesignerChecklist.WarningState Warning { get; private set; }

    public Contractor contractor;
    public Agency agency;
    public Data.Payload payload;
    public Vehicle vehicle;

    /// <summary>
    /// interaction receives this button on hover, while onClick runs on click.
    /// </summary>
    private Action<VehicleDesignerButtonCategory> interaction;
    private Action onClick;

    public void Awake()
    {
      // The listener is added once and never removed; SetAction swaps the target without
      // re-registering.
      button.onClick.AddListener(InvokeAction);
    }

    public void SetAction(Action onClick)
    {
      this.onClick = onClick;
    }

    public void SetInteraction(Action<VehicleDesignerButtonCategory> interaction)
    {
      this.interaction = interaction;
    }

    public void SetLocked(bool isLocked)
    {
      IsLocked = isLocked;
      lockedIcon.SetActive(isLocked);
    }

    private void InvokeAction()
    {
      // A locked button still receives clicks and hover events; only the click action is
      // suppressed.
      if (IsLocked)
      {
        return;
      }

      onClick?.Invoke();
    }

    public void SetValidState(VehicleDesignerChecklist.WarningState warning)
    {
      // The combined building-and-research state is stored as ResearchRequired, so Warning and the
      // icon report only the research part.
      Warning = warning == VehicleDesignerChecklist.WarningState.BuildingAndResearchRequired ?
        VehicleDesignerChecklist.WarningState.ResearchRequired : warning;

      warningIcon.Set(Warning);

      // When the warning icon shows, it hides the locked icon, but IsLocked still blocks clicks.
      if (warningIcon.gameObject.activeSelf && lockedIcon.activeSelf)
      {
        lockedIcon.SetActive(false);
      }

      // Only Critical changes the colours here; every other state, including warnings, gets the
      // default block.
      if (warning == VehicleDesignerChecklist.WarningState.Critical)
      {
        invalidBlock.ApplyToSelectable(button);
      }
      else
      {
        defaultBlock.ApplyToSelectable(button);
      }
    }

    /// <summary>
    /// An empty tag hides its line. Otherwise, a text component that is an AutoLocalise gets the
    /// tag and localises it itself; any other component gets the text localised once here.
    /// </summary>
    public void SetText(string primaryTag, string secondaryTag)
    {
      if (string.IsNullOrEmpty(primaryTag))
      {
        primaryText.gameObject.SetActive(false);
      }
      else
      {
        AutoLocalise primaryAutoLoc = primaryText as AutoLocalise;
        if (primaryAutoLoc != null)
        {
          primaryAutoLoc.tag = primaryTag;
          primaryAutoLoc.gameObject.SetActive(true);
        }
        else
        {
          // This path also reactivates the text, so a line hidden by an earlier empty tag shows
          // again.
          primaryText.text = Localisation.instance.Localise(primaryTag);
          primaryText.gameObject.SetActive(true);
        }
      }

      if (string.IsNullOrEmpty(secondaryTag))
      {
        secondaryText.gameObject.SetActive(false);
      }
      else
      {
        AutoLocalise secondaryAutoLoc = secondaryText as AutoLocalise;
        if (secondaryAutoLoc != null)
        {
          secondaryAutoLoc.tag = secondaryTag;
          secondaryAutoLoc.gameObject.SetActive(true);
        }
        else
        {
          secondaryText.text = Localisation.instance.Localise(secondaryTag);
          secondaryText.gameObject.SetActive(true);
        }
      }
    }

    /// <summary>
    /// Follows the same hide-on-empty rule as SetText, but the strings are shown as given, without
    /// localisation.
    /// </summary>
    public void SetTextDirect(string primary, string secondary)
    {
      if (string.IsNullOrEmpty(primary))
      {
        primaryText.gameObject.SetActive(false);
      }
      else
      {
        primaryText.text = primary;
        primaryText.gameObject.SetActive(true);
      }

      if (string.IsNullOrEmpty(secondary))
      {
        secondaryText.gameObject.SetActive(false);
      }
      else
      {
        secondaryText.text = secondary;
        secondaryText.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Passes the arguments to the LocalisationVariables component, which decides how they fill the
    /// text.
    /// </summary>
    public void SetVariables(params object[] args)
    {
      variables.Set(args);
    }

    #region TOOLTIP
    public void OnPointerEnter(PointerEventData eventData)
    {
      interaction?.Invoke(this);
    }

    /// <summary>
    /// The explicit interface implementations make each binding reachable only through the
    /// interface type, and each returns null when its field was never set.
    /// </summary>
    Contractor IDataBinding<Contractor>.GetBinding()
    {
      return contractor;
    }

    Agency IDataBinding<Agency>.GetBinding()
    {
      return agency;
    }

    Data.Payload IDataBinding<Data.Payload>.GetBinding()
    {
      return payload;
    }

    Vehicle IDataBinding<Vehicle>.GetBinding()
    {
      return vehicle;
    }
    #endregion
  }
}
