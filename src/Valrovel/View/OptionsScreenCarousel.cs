/*
 * Options entry that cycles an integer index from 0 to numValues - 1 using left and right buttons,
 * shows localise(index) as its text, and can mirror the index on a paginator. Initialise wires the
 * buttons and hover events. Setup must run before SelectOption has any effect, and every selection
 * change goes through SelectOption, which fires onValueChanged unless called silently.
 * RecordPrevious stores a snapshot that HasChanged compares with the current index, and
 * RestoreDefault jumps to the configured default. Selecting and deselecting set the Animator's
 * Highlighted and Normal triggers, but the highlight is skipped when the last input came from the
 * mouse.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View
{
  public class OptionsScreenCarousel : OptionsScreenInteractable, ISelectHandler, IDeselectHandler
  {
    [SerializeField]
    private TextSetter valueTextSetter = null;
    [Header("Buttons")]
    [SerializeField]
    private Button leftButton = null;
    [SerializeField]
    private UIOnClicks leftEvents = null;
    [Space]
    [SerializeField]
    private Button rightButton = null;
    [SerializeField]
    private UIOnClicks rightEvents = null;
    [Header("Options Visualizer")]
    [SerializeField]
    private OptionsCarouselPaginator optionCarouselPages = null;

    private int numValues;
    private Func<int, string> localise;
    private Action<int> onValueChanged;
    private int defaultValue;
    private int previousValue;
    private bool loop;
    private bool forceRefresh;
    private bool isSetup;
    private int selectedValue;
    private Animator animator;

    /// <summary>
    /// In this overload the hover callback also gets the current index. selectedValue is read when
    /// hover fires, not when Initialise runs.
    /// </summary>
    public void Initialise(string nameTag, string tooltipTag, Action<OptionsScreenInteractable, int> onHover = null)
    {
      // The same wrapped callback goes to the base selectable and to both arrow buttons.
      if (onHover != null)
        base.Initialise(nameTag, tooltipTag, (interactable) => { onHover(interactable, selectedValue); });
      else
        base.Initialise(nameTag, tooltipTag);

      leftButton.onClick.AddListener(NavigateLeft);
      rightButton.onClick.AddListener(NavigateRight);

      // The paginator is optional, and every use of it is null-conditional.
      optionCarouselPages?.Initialise();

      if (onHover != null)
        SetOnHoverEvents((interactable) => { onHover(interactable, selectedValue); });
    }

    public override void Initialise(string nameTag, string tooltipTag, Action<OptionsScreenInteractable> onHover = null)
    {
      base.Initialise(nameTag, tooltipTag, onHover);

      leftButton.onClick.AddListener(NavigateLeft);
      rightButton.onClick.AddListener(NavigateRight);

      if (onHover != null)
        SetOnHoverEvents(onHover);

      optionCarouselPages?.Initialise();
    }

    public void SetOnHoverEvents(Action<OptionsScreenInteractable> onHover)
    {
      leftEvents.onHover.AddListener(() => { onHover(this); });
      rightEvents.onHover.AddListener(() => { onHover(this); });
    }

    public int MaxValue { get { return numValues; } }
    public void Setup(int numValues, int initialValue, Func<int, string> localise, Action<int> onValueChanged,
      int defaultValue = 0, bool loop = true, bool forceRefresh = false)
    {
      this.numValues = numValues;
      this.localise = localise;
      this.onValueChanged = onValueChanged;
      this.defaultValue = defaultValue;
      this.loop = loop;
      this.forceRefresh = forceRefresh;
      // Setup sets the baseline: previousValue starts at initialValue, so HasChanged stays false
      // until the selection moves.
      this.previousValue = initialValue;
      isSetup = true;

      // This call is silent, so Setup never triggers onValueChanged.
      SelectOption(initialValue, true);
      optionCarouselPages?.Setup(numValues, initialValue);
    }

    public void SetText(string tag)
    {
      valueTextSetter.text = ScriptableObjectSingleton<Localisation>.instance.Localise(tag);
    }

    public override void NavigateLeft()
    {
      // This stays 0 when no branch runs. At index 0 without loop or forceRefresh, the paginator
      // then highlights 0, which matches the selection.
      int optionToHighlight = 0;

      // At index 0, loop wraps to the last value, so with 5 values 0 becomes 4. Without loop,
      // forceRefresh reselects 0 non-silently so onValueChanged fires again.
      if (selectedValue <= 0 && loop)
      {
        optionToHighlight = numValues - 1;
        SelectOption(optionToHighlight);
      }
      else if (selectedValue <= 0 && forceRefresh)
      {
        optionToHighlight = 0;
        SelectOption(optionToHighlight);
      }
      else if (selectedValue > 0)
      {
        optionToHighlight = selectedValue - 1;
        SelectOption(optionToHighlight);
      }

      optionCarouselPages?.HighlightOption(optionToHighlight);
    }

    public override void NavigateRight()
    {
      int maxIndex = numValues - 1;
      int optionToHighlight = 0;

      // At the last index, loop wraps to 0. Without loop, forceRefresh reselects that index so
      // onValueChanged fires again.
      if (selectedValue == maxIndex && loop)
      {
        optionToHighlight = 0;
        SelectOption(optionToHighlight);
      }
      else if (selectedValue == maxIndex && forceRefresh)
      {
        optionToHighlight = selectedValue;
        SelectOption(optionToHighlight);
      }
      else if (selectedValue < maxIndex)
      {
        optionToHighlight = selectedValue + 1;
        SelectOption(optionToHighlight);
      }

      optionCarouselPages?.HighlightOption(optionToHighlight);
    }

    public override void RestoreDefault()
    {
      // This is not silent, so restoring the default reports the change through onValueChanged.
      SelectOption(defaultValue);
      optionCarouselPages?.HighlightOption(defaultValue);
    }

    public override void RecordPrevious()
    {
      previousValue = selectedValue;
    }

    public override void RestorePrevious()
    {
      // This is also non-silent, so rolling back fires onValueChanged with the recorded value.
      SelectOption(previousValue);
      optionCarouselPages?.HighlightOption(previousValue);
    }

    public override bool HasChanged()
    {
      return previousValue != selectedValue;
    }

    public override void Select()
    {
      base.Select();

      // The Highlighted trigger is set in a delayed callback run through CoroutineSingleton rather
      // than immediately. The Animator is looked up lazily and cached.
      DelayExtension.Delay(MonoBehaviourSingleton<CoroutineSingleton>.instance, 1, () =>
      {
        if (animator == null)
          animator = GetComponent<Animator>();

        if (animator != null && ActiveInputDeviceTracker.instance.lastSource != ActiveInputDeviceTracker.SourceType.Mouse)
          animator.SetTrigger("Highlighted");
      });
    }

    public void Refresh()
    {
      // Re-shows the text for the current index without calling onValueChanged.
      SelectOption(selectedValue, true);
    }

    public void SelectOption(int value, bool silent = false)
    {
      // Before Setup, localise and onValueChanged are unset, so calls here are ignored. This also
      // covers OnEnable running before Setup.
      if (!isSetup)
        return;

      selectedValue = value;

      if (!silent)
        onValueChanged(value);

      valueTextSetter.text = localise(value);
    }

    /// <summary>
    /// Re-renders the text silently each time the object becomes active.
    /// </summary>
    private void OnEnable()
    {
      SelectOption(selectedValue, true);
    }

    public void OnSelect(BaseEventData eventData)
    {
      if (animator == null)
        animator = GetComponent<Animator>();

      // Selection made with the mouse gets no Highlighted trigger, whereas OnDeselect always sets
      // Normal.
      if (animator != null && ActiveInputDeviceTracker.instance.lastSource != ActiveInputDeviceTracker.SourceType.Mouse)
        animator.SetTrigger("Highlighted");
    }

    public void OnDeselect(BaseEventData eventData)
    {
      if (animator == null)
        animator = GetComponent<Animator>();

      if (animator != null)
        animator.SetTrigger("Normal");
    }
  }
}
