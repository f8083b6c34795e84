using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// The on-screen cursor a gamepad moves over the UI. It is shown only while allowed by the UI
    /// controller and the last input came from a controller.
    /// </summary>
    public class GamepadUICursor : MonoBehaviourSingleton<GamepadUICursor>
    {
        [SerializeField] private RectTransform cursor;
        [SerializeField] private Canvas canvas;

        private Vector2 screenPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        private bool visible;

        public bool IsActive()
        {
            return visible;
        }

        public void SetVisible(bool visible)
        {
            this.visible = visible;
            if (cursor != null)
            {
                cursor.gameObject.SetActive(visible);
            }
        }

        public Vector2 GetCursorScreenPosition()
        {
            return screenPosition;
        }

        public void MoveCursor(Vector2 delta)
        {
            screenPosition = new Vector2(Mathf.Clamp(screenPosition.x + delta.x, 0f, Screen.width), Mathf.Clamp(screenPosition.y + delta.y, 0f, Screen.height));
            if (cursor != null)
            {
                cursor.position = screenPosition;
            }
        }

        public Camera GetCanvasCamera()
        {
            return canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        }
    }
}
