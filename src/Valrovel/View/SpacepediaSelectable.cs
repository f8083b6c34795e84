/*
 * Turns code calls into the hover, unhover and click UnityEvents of a UIOnClicks component, so a
 * selection can be driven without the pointer.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace Valrovel.View
{
    // Storing variables for hover to press...
    public class SpacepediaSelectable : MonoBehaviour
    {
        [SerializeField]
        private UIOnClicks onClicks;
        [SerializeField]
        private SpacepediaScreen screen;

        public void ClickSelectable()
        {
            onClicks.onClick.Invoke();
        }

        /// <summary>
        /// Each call fires exactly one event, so repeated true calls fire onHover again each time.
        /// </summary>
        public void SetSelected(bool highlighted)
        {
            if (highlighted)
            {
                onClicks.onHover.Invoke();
            }
            else
            {
                onClicks.onUnhover.Invoke();
            }
        }
    }
}
