using UnityEngine;
using UnityEngine.EventSystems;

namespace Valrovel.View
{
    /// <summary>
    /// Simple script that sets the isOn state of a Toggle when this component gets selected
    /// </summary>
    public class SetToggleOnSelect : MonoBehaviour, ISelectHandler
    {
        [SerializeField] UnityEngine.UI.Toggle toggle;
        /// <summary>
        /// Selecting this object, for example by keyboard or gamepad navigation, switches the
        /// toggle on; deselecting never switches it off.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (toggle != null)
                toggle.isOn = true;
        }
    } 
}
