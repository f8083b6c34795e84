/*
 * Base for options screen entries. It holds the name label, the selectable and its hover events,
 * and declares the hooks an options screen calls on each entry. Subclasses supply restore-default,
 * record and restore-previous, and change checks. They may also override Confirm and left/right
 * navigation, which do nothing by default.
 */
using UnityEngine;

namespace Valrovel.View
{
  public abstract class OptionsScreenInteractable : MonoBehaviour
  {
    [UnityEngine.Serialization.FormerlySerializedAs("nameAutoLocalise")]
    [SerializeField]
    protected AutoLocalise textOptionName = null;
    [UnityEngine.Serialization.FormerlySerializedAs("_selectable")]
    [SerializeField]
    private UnityEngine.UI.Selectable selectable = null;
    [SerializeField]
    private UIOnClicks selectableEvents = null;

    public UnityEngine.UI.Selectable Selectable { get { return selectable; } }
    /// <summary>
    /// Reads the name tag back from the label it was written to in Initialise.
    /// </summary>
    public string NameTag { get { return textOptionName.tag; } }
    public string TooltipTag { get; set; }

    public virtual void Initialise(string nameTag, string tooltipTag, System.Action<OptionsScreenInteractable> onHover = null)
    {
      textOptionName.tag = nameTag;
      TooltipTag = tooltipTag;

      if (onHover != null)
      {
        // Hovering the selectable passes this entry to the callback; no listener is added when
        // onHover is null.
        selectableEvents.onHover.AddListener(() => { onHover(this); });
      }
    }


    public virtual void Select()
    {
      Selectable.Select();
      // After giving the selectable focus, OnSelect is called directly with null event data, so
      // any override of OnSelect must accept null.
      Selectable.OnSelect(null);
    }

    public virtual void Confirm()
    {
    }

    public abstract void RestoreDefault();
    public abstract void RecordPrevious();
    public abstract void RestorePrevious();
    public abstract bool HasChanged();

    public virtual void NavigateLeft() { }
    public virtual void NavigateRight() { }
  }
}
