using UnityEngine;
using UnityEngine.EventSystems;

namespace Valrovel.View
{
    /// <summary>
    /// Tracks whether a scroll view is being dragged (pointer held down on it), so scene input can
    /// leave the drag alone.
    /// </summary>
    public class ScrollEventHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private static int dragging;

        private bool isDragging;

        public static bool IsDraggingAny()
        {
            return dragging > 0;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!isDragging)
            {
                isDragging = true;
                dragging++;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            StopDragging();
        }

        private void OnDisable()
        {
            StopDragging();
        }

        private void StopDragging()
        {
            if (isDragging)
            {
                isDragging = false;
                dragging--;
            }
        }
    }
}
