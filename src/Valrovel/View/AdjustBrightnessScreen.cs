/*
 * Shows the brightness adjustment view. Entering it adds the settings scene in brightness mode and
 * switches to the default view state. Back and apply both unload that scene and return the options
 * screen to its last state, because apply only calls GoBack.
 */
using UnityEngine.UI;

namespace Valrovel.View
{
  public class AdjustBrightnessScreen : AstroViewElement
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

    public override void AstroInitialise(Controller ac)
    {
      base.AstroInitialise(ac);

      backButton.onClick.AddListener(GoBack);
      applyButton.onClick.AddListener(OnApplyButtonClicked);
      // Cancel and the first additional action run the same handlers as the two buttons, going
      // through InvokeIfEnabled.
      SetAction(UIAction.Navigate_Cancel, () => InvokeIfEnabled(backButton));
      SetAction(UIAction.Navigate_Additional_Action_1, () => InvokeIfEnabled(applyButton));
    }

    public void GoBack()
    {
      astroController.scenes.Unload<AdjustSettingsScene>();
      ClientViewer.GetViewElement<OptionsScreen>().EnterLastState();
    }

    public void OnApplyButtonClicked()
    {
      GoBack();
    }

    public void EnterDefaultContext()
    {
      // The scene has to be added before its controller is fetched. Passing true selects
      // brightness mode, while the safe-area screen passes false for the same scene.
      astroController.scenes.Add<AdjustSettingsScene>();
      astroController.scenes.GetController<AdjustSettingsScene>().SetBrightnessAdjust(true);
      controller.SetViewState(defaultState, true);
    }
  }
}
