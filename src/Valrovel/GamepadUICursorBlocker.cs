/*
 * Handles pointer-enter events through IPointerEnterHandler with an empty handler body.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace Valrovel
{
    public class GamepadUICursorBlocker : MonoBehaviour, IPointerEnterHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
        }
    }
}
