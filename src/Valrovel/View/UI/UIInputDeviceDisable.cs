using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Hides an object (a gamepad glyph, say) unless the last input came from a controller, or
    /// always while forced off.
    /// </summary>
    public class UIInputDeviceDisable : MonoBehaviour
    {
        [SerializeField] private GameObject target;

        private bool forcedDisabled;

        private GameObject Target => target != null ? target : gameObject;

        private void OnEnable()
        {
            ActiveInputDeviceTracker.instance.OnSourceSwitched += OnSourceSwitched;
            Refresh();
        }

        private void OnDisable()
        {
            ActiveInputDeviceTracker.instance.OnSourceSwitched -= OnSourceSwitched;
        }

        public void ForceDisabled(bool disabled)
        {
            forcedDisabled = disabled;
            Refresh();
        }

        private void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
        {
            Refresh();
        }

        private void Refresh()
        {
            bool show = !forcedDisabled && ActiveInputDeviceTracker.LastSourceWasController;
            if (Target == gameObject)
            {
                // Hiding itself would stop it hearing the device switch, so only its graphics go.
                foreach (Behaviour graphic in GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
                {
                    graphic.enabled = show;
                }
            }
            else
            {
                Target.SetActive(show);
            }
        }
    }
}
