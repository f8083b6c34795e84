using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Keeps a UI object over a scene object: each frame the target's position, seen through the
    /// scene camera, is placed on the canvas.
    /// </summary>
    public class UIFollowTransform : MonoBehaviour
    {
        public Transform target;
        public Camera sceneCamera;
        public Canvas canvas;

        private void LateUpdate()
        {
            if (target == null || sceneCamera == null || canvas == null)
            {
                return;
            }

            Vector3 screen = sceneCamera.WorldToScreenPoint(target.position);
            Camera canvasCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            RectTransform parent = transform.parent as RectTransform;
            if (parent != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, canvasCamera, out Vector2 local))
            {
                transform.localPosition = local;
            }
        }
    }
}
