/*
 * Lists the supplementary parts offered by the designer state as pooled list items and shows the
 * chosen one's name, level and locked message. A toggle drives the expanded state of the part info
 * panel. Set clears and refills the pool on each call, hides the whole panel when the list is
 * empty, and reports through active whether anything was shown. Selecting a default item is
 * scheduled as a delayed call instead of being made inline, so it runs after the items are set up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.VehicleDesigner
{
  using static Valrovel.Data;

  public class PartInfoSupplementaryItem : PartInfoBaseItem
  {
    [Header("Part List")]
    [SerializeField]
    private VehicleDesignerPartListItem itemTemplate = null;
    [SerializeField]
    private RectTransform partParent = null;

    [Header("Info")]
    [SerializeField]
    private AutoLocalise suppName = null;
    [SerializeField]
    private LocalisationVariables suppVariables = null;

    [Header("Message")]
    [SerializeField]
    private GameObject lockedMessage = null;

    [Header("Toggle")]
    [SerializeField]
    private Toggle toggle = null;

    private MonoBehaviourPooler<VehiclePart, VehicleDesignerPartListItem> partsPooler;

    private bool initialised = false;

    private VehicleDesignerPartInfo info;

    /// <summary>
    /// Each pooled instance is passed to its own Initialise through the process callback, and the
    /// template is hidden so it never shows as a list entry.
    /// </summary>
    public void Initialise()
    {
      partsPooler = new MonoBehaviourPooler<VehiclePart, VehicleDesignerPartListItem>(
        itemTemplate,
        partParent,
        process: (_, i) => { i.Initialise(); }
      );

      itemTemplate.gameObject.SetActive(false);

      initialised = true;
    }

    /// <summary>
    /// Initialisation is lazy, so Set works even if the owner never called Initialise. info is
    /// stored before anything else so OnToggle can reach it.
    /// </summary>
    public void Set(VehicleDesignerPartInfo info, VehicleDesignerState state, VehiclePart current, out bool active)
    {
      active = false;
      this.info = info;

      if (!initialised)
      {
        Initialise();
      }

      partsPooler.Clear();

      List<VehiclePart> list = state.GetSupplementaryList();

      // In this case active stays false and no auto-select is scheduled.
      if (list.Count == 0)
      {
        gameObject.SetActive(false);
        return;
      }

      VehicleDesignerChecklist checklist = state.GetChecklist();
      // Clears the shared selection for the Supplementary type before the new items mark
      // themselves selected.
      VehicleDesignerPartListItem.ResetSelected(VehiclePart.Type.Supplementary);
      partsPooler.SetActive(list);

      partsPooler.MapActive(
        process: (part, instance) =>
        {
          instance.Setup(
            part,
            checklist.ValidWithSupplementary(part),
            callback: supp =>
            {
              // When an item is clicked, the shared name and level display is updated, info learns
              // which supplementary was chosen, and the locked message follows that instance's
              // lock state.
              suppName.tag = $"Name_{supp.id}";
              suppVariables.Set("level", state.GetPartLevel(supp));
              info.SelectSupplementary(supp);
              lockedMessage.SetActive(instance.IsLocked);
            },
            onDouble: info.ConfirmPart
          );

          // Highlights the item matching the temp vehicle's current supplementary.
          instance.SetSelected(state.TempVehicle.supplementary);
          instance.SetValidState(checklist.ValidWithSupplementary(part));
          instance.gameObject.SetActive(true);
        }
      );

      MonoBehaviourSingleton<CoroutineSingleton>.instance.Delay(
        1,
        () => AutoSelect(current)
      );

      active = true;
      gameObject.SetActive(true);
    }

    /// <summary>
    /// Prefers the item whose id matches currentPart and falls back to the first active instance
    /// when currentPart is null or not listed. Nothing is selected if the pool is empty when the
    /// delay fires.
    /// </summary>
    private void AutoSelect(VehiclePart currentPart)
    {
      if (partsPooler.active > 0)
      {
        bool matchFound = false;

        if (currentPart != null)
        {
          VehiclePart match = partsPooler.Shortcuts.Find((VehiclePart p) => p.id == currentPart.id);

          if (match != null)
          {
            partsPooler.Get(match).Select();
            matchFound = true;
          }
        }

        if (!matchFound)
        {
          partsPooler.Instances[0].Select();
        }
      }
    }

    public void OnEnable()
    {
      // isOn is reset before the listener is added, so the reset does not call OnToggle.
      toggle.isOn = false;
      toggle.onValueChanged.AddListener(OnToggle);
    }

    public void OnDisable()
    {
      toggle.onValueChanged.RemoveListener(OnToggle);
    }

    public void SetToggle(bool isOn)
    {
      toggle.isOn = isOn;
    }

    private void OnToggle(bool isOn)
    {
      // info is null until the first Set, so toggling before then does nothing.
      if (info != null)
        info.SetExpandedState(isOn, false);
    }
  }
}
