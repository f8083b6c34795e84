/*
 * Lets the user set the display safe area as a percentage from 90 to 100, and previews it by
 * shrinking a RectTransform's anchors. Becoming visible stores the current setting in lastSafe.
 * Slider moves and the increment and decrement shortcuts write display.safeArea directly and
 * refresh the preview. Back restores lastSafe through SetSafeArea. Apply marks the safe area as
 * set, applies the display settings, and saves them only during initial setup. Both paths unload
 * the settings scene, then go to the title context or to the options screen's last state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
  public class AdjustSafeAreaScreen : AstroViewElement
  {
    [UnityEngine.Header("UI View States")]
    [UnityEngine.SerializeField]
    private UIViewState defaultState = null;

    [UnityEngine.Header("Buttons")]
    [UnityEngine.SerializeField]
    private OptionsScreenSlider slider = null;
    [UnityEngine.SerializeField]
    private Button backButton = null;
    [UnityEngine.SerializeField]
    private Button applyButton = null;
    [SerializeField]
    private RectTransform scaleTransform = null;

    [SerializeField]
    private XboxAccountUI xboxAccountUI = null;

    private UserSettings Settings { get { return astroController.settings; } }
    private bool initialSetup = false;
    /// <summary>
    /// Holds the value from when the screen became visible; GoBack restores it, which discards live
    /// edits.
    /// </summary>
    private int lastSafe = 100;

    protected override void OnVisible()
    {
      base.OnVisible();

      lastSafe = Settings.display.safeArea;
      slider.SetValue(lastSafe);

      UpdateSafeZone();
    }

    public override void AstroInitialise(Controller ac)
    {
      base.AstroInitialise(ac);

      backButton.onClick.AddListener(GoBack);
      applyButton.onClick.AddListener(OnApplyButtonClicked);
      SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(backButton));
      SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(applyButton));
      SetAction(UIAction.Navigate_Additional_Action_5, IncrementSlider);
      SetAction(UIAction.Navigate_Additional_Action_7, DecrementSlider);

      // The slider runs from 90 to 100 in steps of 1, and each change writes the setting and
      // refreshes the preview. The last callback ignores its flag and passes the current value to
      // SetSafeArea.
      slider.Setup(90, 100, Settings.display.safeArea, 1,
        value =>
        {
          Settings.display.safeArea = value;
          UpdateSafeZone();
        }, Settings.display.safeArea, true,
        isDefault =>
        {
          Settings.SetSafeArea(Settings.display.safeArea);
        });
    }

    private void SwitchXboxAccount()
    {
    }

    private void IncrementSlider()
    {
      // The clamp keeps shortcut steps inside the slider's 90–100 range, so incrementing at 100
      // stays at 100.
      Settings.display.safeArea = Mathf.Clamp(Settings.display.safeArea + 1, 90, 100);
      slider.SetValue(Settings.display.safeArea);
      UpdateSafeZone();
    }

    private void DecrementSlider()
    {
      Settings.display.safeArea = Mathf.Clamp(Settings.display.safeArea - 1, 90, 100);
      slider.SetValue(Settings.display.safeArea);
      UpdateSafeZone();
    }

    public void UpdateSafeZone()
    {
      // Half of the missing percentage is trimmed from each side. With safeArea 90, offset = (100
      // - 90) / 200 = 0.05, so the anchors span 0.05 to 0.95, which is 90% of the parent on each
      // axis.
      float offset = (100 - Settings.display.safeArea) / 200f;
      scaleTransform.anchorMax = new Vector2(1f - offset, 1f - offset);
      scaleTransform.anchorMin = new Vector2(offset, offset);
    }

    public void GoBack()
    {
      Settings.SetSafeArea(lastSafe);
      Close();
    }

    public void Close()
    {
      astroController.scenes.Unload<AdjustSettingsScene>();

      // initialSetup is set by EnterDefaultContext and decides where closing returns to.
      if (initialSetup)
        clientViewer.EnterTitleContext();
      else
        ClientViewer.GetViewElement<OptionsScreen>().EnterLastState();
    }

    public void OnApplyButtonClicked()
    {
      Settings.display.safeAreaSet = true;
      Settings.ApplyDisplaySettings();

      // When opened from the options screen, the settings are applied here but not saved.
      if (initialSetup)
        Settings.SaveDisplaySettings();

      Close();
    }

    public void EnterDefaultContext(bool initial = false)
    {
      // This must be set on entry because both Close and OnApplyButtonClicked read it later.
      initialSetup = initial;

      astroController.scenes.Add<AdjustSettingsScene>();
      astroController.scenes.GetController<AdjustSettingsScene>().SetBrightnessAdjust(false);
      controller.SetViewState(defaultState, true);
    }
  }
}
