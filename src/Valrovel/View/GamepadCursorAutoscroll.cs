/*
 * Each LateUpdate, while the gamepad UI cursor is active, scrolls the ScrollRect on this object in
 * two independent ways. If right-stick scrolling is allowed and an AstroViewElement parent exists,
 * the Navigate_Scroll direction changes the normalized scroll positions at a per-second rate. If
 * left-stick autoscroll is on and the content is larger than the viewport on a scrollable axis, a
 * cursor inside an edge band of the viewport scrolls the content and is pushed back to the band's
 * inner edge. Awake must run first, since it caches the viewport transform, canvas and view
 * element that LateUpdate reads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View {
    /// <summary>
    /// Handles the autoscrolling of the scroll rect, based on the gamepad cursor position.
    /// Attach to your ScrollRect
    /// </summary>
    public class GamepadCursorAutoscroll : MonoBehaviour {
        /// <summary>
        /// Used in place of any negative serialized speed.
        /// </summary>
        const float DEFAULT_SCROLL_SPEED = 1f;

        [SerializeField] bool allowRightStickScroll = true;
        [SerializeField] bool allowLeftStickAutoscroll = false;
        /// <summary>
        /// Fraction of the viewport height, measured from both the bottom and the top, that
        /// triggers autoscroll; 0.1 means the lowest and highest tenth.
        /// </summary>
        [SerializeField] float verticalScrollArea = 0.1f;
        [SerializeField] float horizontalScrollArea = 0.1f;
        /// <summary>
        /// Normalized scroll units per second. The -1 default is replaced in Awake, so any negative
        /// value becomes 1, while zero stays zero and stops stick scrolling.
        /// </summary>
        [SerializeField] float rightStickScrollSpeed = -1f;

        /// <summary>
        /// Holds the viewport's RectTransform rather than the ScrollRect's, so all cursor math is
        /// relative to the visible area.
        /// </summary>
        RectTransform rectTransform;
        ScrollRect scrollRect;
        Canvas scrollCanvas;
        AstroViewElement viewElement;

        /// <summary>
        /// Requires a ScrollRect on this GameObject with an assigned viewport.
        /// </summary>
        void Awake() {
            if(rightStickScrollSpeed < 0f)
                rightStickScrollSpeed = DEFAULT_SCROLL_SPEED;

            scrollRect = GetComponent<ScrollRect>();
            rectTransform = scrollRect.viewport.GetComponent<RectTransform>();
            scrollCanvas = scrollRect.GetComponentInParent<Canvas>();
            // May be null, in which case the right-stick branch in LateUpdate is skipped.
            viewElement = scrollRect.GetComponentInParent<AstroViewElement>();
        }

        public void LateUpdate() {
            if(GamepadUICursor.instance.IsActive()) {

                if(allowRightStickScroll && viewElement) {
                    Vector2 controllerScrollDirection = viewElement.GetDirection(UIAction.Navigate_Scroll);

                    if(scrollRect.vertical) {
                        // Uses unscaled time so scrolling still works while timeScale is zero; for
                        // example, full stick, speed 1 and a 0.016 s frame move 0.016 of the
                        // range.
                        float dy = controllerScrollDirection.y * rightStickScrollSpeed * Time.unscaledDeltaTime;
                        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition + dy);
                    }

                    if(scrollRect.horizontal) {
                        float dx = controllerScrollDirection.x * rightStickScrollSpeed * Time.unscaledDeltaTime;
                        scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition + dx);
                    }
                }

                // Autoscroll only runs when there is content to reveal on at least one scrollable
                // axis.
                if(allowLeftStickAutoscroll &&                                                  // Allows Left Stick Autoscroll
                        ((scrollRect.horizontal && scrollRect.content.rect.width > scrollRect.viewport.rect.width) ||     // Content width is greater than the viewport width
                         (scrollRect.vertical && scrollRect.content.rect.height > scrollRect.viewport.rect.height))) {     // OR Content height is greater than the viewport height

                    Vector2 localCursor;
                    Vector2 globalCursor = GamepadUICursor.instance.GetCursorScreenPosition();
                    // The cursor is processed only when its screen point maps onto the viewport's
                    // plane.
                    if(RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, globalCursor, GamepadUICursor.instance.GetCanvasCamera(), out localCursor)) {
                        float localTop = (1f - verticalScrollArea);
                        float localRight = (1f - horizontalScrollArea);

                        // Gives 0..1 inside the viewport, with values outside that range when the
                        // cursor is beyond it.
                        Vector2 normCursor = Rect.PointToNormalized(rectTransform.rect, localCursor);

                        Vector2 offsetScroll = Vector2.zero;
                        if(scrollRect.vertical) {
                            // With an area of 0.1, a cursor at 0.04 gives an offset of +0.06, and
                            // one at 0.97 against a top of 0.9 gives -0.07.
                            if(normCursor.y < verticalScrollArea)
                                offsetScroll.y += (verticalScrollArea - normCursor.y);
                            else if(normCursor.y > localTop)
                                offsetScroll.y += (localTop - normCursor.y);
                        }
                        if(scrollRect.horizontal) {
                            if(normCursor.x < horizontalScrollArea)
                                offsetScroll.x += (horizontalScrollArea - normCursor.x);
                            if(normCursor.x > localRight)
                                offsetScroll.x += (localRight - normCursor.x);
                        }

                        if(offsetScroll != Vector2.zero) {
                            if(scrollRect.vertical) {
                                // Converts the offset from viewport fractions to content
                                // fractions: 0.06 with a 300-unit viewport and 900-unit content
                                // gives 0.02.
                                float offsetInVerticalScroll = (offsetScroll.y * scrollRect.viewport.rect.height) / scrollRect.content.rect.height;
                                float verticalNormalizedPosition = scrollRect.verticalNormalizedPosition - offsetInVerticalScroll;
                                // At either end of the range, the position is clamped and the axis
                                // offset is zeroed, so the cursor is not pushed on an axis that
                                // cannot scroll further.
                                if(verticalNormalizedPosition < 0f) {
                                    offsetScroll.y = 0f;
                                    verticalNormalizedPosition = 0f;
                                } else if(verticalNormalizedPosition > 1f) {
                                    offsetScroll.y = 0f;
                                    verticalNormalizedPosition = 1f;
                                }

                                scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
                            }

                            if(scrollRect.horizontal) {
                                float offsetInVerticalScroll = (offsetScroll.x * scrollRect.viewport.rect.width) / scrollRect.content.rect.width;
                                // Horizontal subtracts the offset just like vertical, because both
                                // normalized axes run in the same direction as the cursor's local
                                // coordinates.
                                float horizontalNormalizedPosition = scrollRect.horizontalNormalizedPosition - offsetInVerticalScroll;
                                if(horizontalNormalizedPosition < 0f) {
                                    offsetScroll.x = 0f;
                                    horizontalNormalizedPosition = 0f;
                                } else if(horizontalNormalizedPosition > 1f) {
                                    offsetScroll.x = 0f;
                                    horizontalNormalizedPosition = 1f;
                                }

                                scrollRect.horizontalNormalizedPosition = horizontalNormalizedPosition;
                            }

                            // Adding the offset moves the cursor to the band edge (0.04 + 0.06 =
                            // 0.10). That point is then converted through local, world and screen
                            // space using the scroll canvas's world camera.
                            if(offsetScroll.magnitude > 0.001f) {
                                Vector2 adjustNormCursor = normCursor + offsetScroll;
                                Vector2 adjustLocalCursor = Rect.NormalizedToPoint(rectTransform.rect, adjustNormCursor);
                                Vector2 adjustGlobalCursor = scrollCanvas.worldCamera.WorldToScreenPoint(rectTransform.TransformPoint(adjustLocalCursor));

                                GamepadUICursor.instance.MoveCursor(adjustGlobalCursor);
                            }
                        }
                    }
                }
            }
        }
    }
}
