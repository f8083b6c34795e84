/*
 * A camera cursor that moves to positions given by the camera controller, turns with the camera's
 * yaw, and swaps its sprite to show the current tool state. SetMode picks one of nine sprites:
 * normal, plus demolish and move, each with valid, invalid and insufficient-money variants.
 * SetActionsBlocked hides the sprite without disabling the object. Initialise must be called with
 * the owning controller before the first Update, because Update reads that controller's rotation.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class BaseCameraCursor : CameraControllerCursor
    {
        public enum CursorMode
        {
            Normal, Demolish, Demolish_Valid, Demolish_Invalid, Demolish_InsufficientMoney, Move, Move_Valid, Move_Invalid, Move_InsufficientMoney
        }

        private BaseCameraController cameraController;

        [Header("Sprite Renderer")]
        [SerializeField] private SpriteRenderer cameraSpriteRenderer;

        [Header("Normal Sprite")]
        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite demolishSprite;
        [SerializeField] private Sprite demolishValidSprite;
        [SerializeField] private Sprite demolishInvalidSprite;
        [SerializeField] private Sprite demolishMoneySprite;
        [SerializeField] private Sprite moveSprite;
        [SerializeField] private Sprite moveValidSprite;
        [SerializeField] private Sprite moveInvalidSprite;
        [SerializeField] private Sprite moveMoneySprite;

        private CursorMode cursorMode;

        public void SetActionsBlocked(bool b)
        {
            // Only the renderer is toggled, so Update keeps turning the cursor while it is hidden.
            cameraSpriteRenderer.enabled = !b;
        }

        public void Initialise(BaseCameraController cameraController)
        {
            this.cameraController = cameraController;
        }

        public override void OnUpdatePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void Update()
        {
            // Only the y angle is copied, so the cursor stays level while facing the camera's
            // heading.
            transform.rotation = Quaternion.Euler(0f, cameraController.transform.eulerAngles.y, 0f);
        }

        public void SetMode(CursorMode mode)
        {
            this.cursorMode = mode;
            // Each enum value has its own serialized sprite; an unassigned field leaves the
            // renderer with no sprite.
            switch(mode)
            {
                case CursorMode.Normal: cameraSpriteRenderer.sprite = normalSprite; break;
                case CursorMode.Demolish: cameraSpriteRenderer.sprite = demolishSprite; break;
                case CursorMode.Demolish_Valid: cameraSpriteRenderer.sprite = demolishValidSprite; break;
                case CursorMode.Demolish_Invalid: cameraSpriteRenderer.sprite = demolishInvalidSprite; break;
                case CursorMode.Demolish_InsufficientMoney: cameraSpriteRenderer.sprite = demolishMoneySprite; break;
                case CursorMode.Move: cameraSpriteRenderer.sprite = moveSprite; break;
                case CursorMode.Move_Valid: cameraSpriteRenderer.sprite = moveValidSprite; break;
                case CursorMode.Move_Invalid: cameraSpriteRenderer.sprite = moveInvalidSprite; break;
                case CursorMode.Move_InsufficientMoney: cameraSpriteRenderer.sprite = moveMoneySprite; break;
            }
        }
    }
}
