/*
 * Shows a planet-name label only while the active input is something other than keyboard or mouse,
 * and changes its localisation tag when a different planetary body is selected. Initialise must
 * run first: it sets visibility from the last input source, subscribes to later source switches
 * and seeds the label with Earth. Set ignores selectables that are not planetary bodies and
 * repeats of the current body; while the label is shown it cross-fades through transitionCg, and
 * otherwise it swaps the tag at once.
 */
using static Valrovel.Data;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace Valrovel.View
{
    public class ControllerPlanetLabel : MonoBehaviour
    {
        [Header("Components"), SerializeField] private CanvasGroup globalCg;
        [SerializeField] private CanvasGroup transitionCg;
        [SerializeField] private AutoLocalise bodyLabel;
        
        [Header("Tweens")]
        [SerializeField] private float displayTime = 0.1f;
        [SerializeField] private float transitionTime = 0.1f;

        private Tween transitionTween;
        private bool active;
        private PlanetaryBody cachedBody;
        
        public void Initialise()
        {
            Display(ActiveInputDeviceTracker.LastSourceWasController);

            MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched +=
                source => Display(source != ActiveInputDeviceTracker.SourceType.Keyboard && source != ActiveInputDeviceTracker.SourceType.Mouse);

            bodyLabel.tag = "Name_Body_" + PlanetaryBody.Earth;
            cachedBody = PlanetaryBody.Earth;
        }

        public void Set(SolarSystemSelectableView selectable)
        {
            SolarSystemPlanetaryBodyView bodyView = selectable as SolarSystemPlanetaryBodyView;

            if(bodyView == null)
                return;
            
            if(cachedBody == bodyView.planetaryBody)
                return;

            cachedBody = bodyView.planetaryBody;

            if(active)
            {
                // Killing the previous sequence stops a half-finished cross-fade from writing an
                // older body's tag after this one.
                transitionTween.Kill();

                Sequence sequence = DOTween.Sequence();
                sequence.Append(transitionCg.DOFade(0f, transitionTime));
                // The tag changes between the two fades, while transitionCg is fully transparent;
                // with transitionTime 0.1 the text swaps at 0.1s and is fully visible again at
                // 0.2s.
                sequence.AppendCallback(() => bodyLabel.tag = "Name_Body_" + bodyView.planetaryBody);
                sequence.Append(transitionCg.DOFade(1f, transitionTime));

                transitionTween = sequence;
            }
            else
                bodyLabel.tag = "Name_Body_" + bodyView.planetaryBody;
        }
        
        public void Display(bool show)
        {
            globalCg.DOFade(show ? 1f : 0f, displayTime);
            globalCg.blocksRaycasts = show;
            globalCg.interactable = show;
            // The flag is set at once, not when the fade ends, so a Set call right after
            // Display(true) already cross-fades.
            active = show;
        }
    }
}
