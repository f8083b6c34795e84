/*
 * The UIStateController first calls Initialise, which fills in any missing root, canvas and
 * animator, and then PostInitialise. It later moves the element between states with SetState,
 * which toggles the root and calls OnVisible or OnHidden only on the boundary with Closed.
 * Subclasses register callbacks with SetAction, optionally limited to modes; OnActionTriggered
 * passes an action to them only while the state is Active, together with the int stored by
 * SetMode. The remaining helpers move or click the EventSystem selection and scroll a ScrollRect
 * so that an item is in view.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Base of every screen and HUD element. The UIStateController makes one instance per element
    /// prefab and shows it while the current view state lists it; an element answers the actions it
    /// set, per mode, while it is active.
    /// </summary>
    public class UIViewElement : MonoBehaviour
    {
        /// <summary>
        /// Active and HoverDisable both keep the root shown, since visible only checks for Closed;
        /// only Active lets OnActionTriggered reach the callbacks.
        /// </summary>
        public enum State
        {
            Closed,
            Active,
            HoverDisable
        }

        [SerializeField] public GameObject root;
        [SerializeField] protected Canvas canvas;
        [SerializeField] protected Animator animator;

        /// <summary>
        /// Holds every callback registered through SetAction, with its input type and, when given,
        /// the mode ints it is limited to.
        /// </summary>
        private readonly InputActions input = new InputActions();

        public UIStateController controller { get; private set; }
        public UIViewElement prefab { get; private set; }
        public State state { get; private set; } = State.Closed;
        public bool visible => state != State.Closed;
        /// <summary>
        /// Stored as an int so that each subclass can use its own mode enum; SetMode and GetMode
        /// convert to and from it.
        /// </summary>
        protected int mode { get; private set; }

        protected Localisation local => Localisation.instance;

        public virtual void Initialise(UIStateController controller, UIViewElement prefab)
        {
            this.controller = controller;
            this.prefab = prefab;

            // Missing references fall back in turn: root to this object, canvas to the nearest
            // Canvas above, animator to an Animator on this object.
            if (root == null)
            {
                root = gameObject;
            }

            if (canvas == null)
            {
                canvas = GetComponentInParent<Canvas>();
            }

            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Runs once every element has been initialised.
        /// </summary>
        public virtual void PostInitialise()
        {
        }

        /// <summary>
        /// Called by the controller when a view state shows, hides or covers this element.
        /// </summary>
        public void SetState(State next)
        {
            // The old state is kept to judge the transition. Active to HoverDisable, or setting
            // the same state again, only changes the field and calls nothing.
            State previous = state;
            state = next;
            if (previous == State.Closed && next != State.Closed)
            {
                SetRootActive(true);
                OnVisible();
            }
            else if (previous != State.Closed && next == State.Closed)
            {
                // OnHidden runs while the root is still active, and OnVisible only after the root
                // has been activated.
                OnHidden();
                SetRootActive(false);
            }
        }

        public virtual void SetRootActive(bool b)
        {
            root.SetActive(b);
        }

        protected virtual void OnVisible()
        {
        }

        protected virtual void OnHidden()
        {
        }

        protected void SwitchViewState(UIViewState state)
        {
            controller.SetViewState(state);
        }

        public void SetMode<T>(T mode) where T : struct, IConvertible
        {
            // Uses the IConvertible value with no format provider; an enum member whose underlying
            // value is 2 is stored as 2.
            this.mode = mode.ToInt32(null);
            OnModeSet(this.mode);
        }

        public T GetMode<T>() where T : struct, IConvertible
        {
            // Enum types are built from the int with Enum.ToObject; any other type, such as int or
            // long, goes through Convert.ChangeType.
            return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), mode) : (T)Convert.ChangeType(mode, typeof(T));
        }

        protected virtual void OnModeSet(int mode)
        {
        }

        public void SetAction(object action, Action callback)
        {
            // Without an input type, a callback is registered for the Down input.
            input.SetAction(action, callback, (int)UIActionSet.EInput.Down);
        }

        public void SetAction(object action, Action callback, UIActionSet.EInput inputType)
        {
            input.SetAction(action, callback, (int)inputType);
        }

        public void SetAction<T>(object action, Action callback, params T[] modes) where T : struct, IConvertible
        {
            // The modes are turned into the same ints that SetMode stores, so they can be compared
            // with mode when the action arrives.
            input.SetAction(action, callback, (int)UIActionSet.EInput.Down, modes.Select(m => m.ToInt32(null)).ToArray());
        }

        public void SetAction<T>(object action, Action callback, UIActionSet.EInput inputType, params T[] modes) where T : struct, IConvertible
        {
            input.SetAction(action, callback, (int)inputType, modes.Select(m => m.ToInt32(null)).ToArray());
        }

        public void ClearAction(object action)
        {
            input.ClearAction(action);
        }

        /// <summary>
        /// Calls what this element set for the action in its current mode; true if it answered.
        /// </summary>
        public virtual bool OnActionTriggered(object action, UIActionSet.ETriggerType triggerType)
        {
            // The && stops here unless the state is Active, so Closed and HoverDisable elements
            // always return false and never touch input.
            return state == State.Active && input.OnActionTriggered(action, mode, triggerType);
        }

        public Vector2 GetDirection(UIAction action)
        {
            // Gives zero while there is no controller or action set, for example before
            // Initialise.
            return controller != null && controller.actionSet != null ? controller.actionSet.GetDirection(action) : Vector2.zero;
        }

        protected void NavigateUp()
        {
            Navigate(MoveDirection.Up);
        }

        protected void NavigateDown()
        {
            Navigate(MoveDirection.Down);
        }

        private static void Navigate(MoveDirection direction)
        {
            // With no EventSystem, or nothing selected, or a selection that is not a Selectable,
            // navigation does nothing.
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Selectable current = selected != null ? selected.GetComponent<Selectable>() : null;
            if (current == null)
            {
                return;
            }

            // At the edge of the navigation graph the Find call gives null and the selection stays
            // where it is.
            Selectable next = direction == MoveDirection.Up ? current.FindSelectableOnUp() : current.FindSelectableOnDown();
            if (next != null)
            {
                next.Select();
            }
        }

        protected void ClickSelected()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            if (selected == null)
            {
                return;
            }

            // A Button takes precedence over a Toggle on the same object; inactive or
            // non-interactable controls are ignored.
            Button button = selected.GetComponent<Button>();
            if (button != null && button.IsActive() && button.IsInteractable())
            {
                button.onClick.Invoke();
                return;
            }

            Toggle toggle = selected.GetComponent<Toggle>();
            if (toggle != null && toggle.IsActive() && toggle.IsInteractable())
            {
                // Setting isOn also fires the toggle's onValueChanged, just as a click would.
                toggle.isOn = !toggle.isOn;
            }
        }

        /// <summary>
        /// Scrolls the scroll view holding the item so that the item is in view.
        /// </summary>
        public void ScrollToShowItem(GameObject item)
        {
            ScrollRect scrollRect = item.GetComponentInParent<ScrollRect>();
            // The item must sit under the ScrollRect's content, not only somewhere below the
            // ScrollRect.
            if (scrollRect == null || scrollRect.content == null || !item.transform.IsChildOf(scrollRect.content))
            {
                return;
            }

            RectTransform content = scrollRect.content;
            // Without a viewport, the ScrollRect's own rect is the visible area.
            RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            RectTransform target = (RectTransform)item.transform;

            // The height that can be scrolled: content 1000 tall in a viewport 400 tall leaves
            // 600. At 0 or less everything already fits, and the division below is never reached.
            float hidden = content.rect.height - viewport.rect.height;
            if (hidden <= 0f)
            {
                return;
            }

            // Negating the content-space y of the item's top and bottom edges turns them into
            // distances downward, the same direction in which offset grows.
            float top = -content.InverseTransformPoint(target.TransformPoint(new Vector3(0f, target.rect.yMax, 0f))).y;
            float bottom = -content.InverseTransformPoint(target.TransformPoint(new Vector3(0f, target.rect.yMin, 0f))).y;
            // A normalized position of 1 is the top, so 0.5 with 600 hidden is an offset of 300
            // down.
            float offset = (1f - scrollRect.verticalNormalizedPosition) * hidden;

            // With offset 300 and viewport 400: an item top at 250 moves the offset to 250, an
            // item bottom at 760 moves it to 360, and an item already between 300 and 700 leaves
            // it unchanged.
            if (top < offset)
            {
                offset = top;
            }
            else if (bottom > offset + viewport.rect.height)
            {
                offset = bottom - viewport.rect.height;
            }

            // Converts back: 360 of 600 is 0.6, giving a position of 0.4; the clamp keeps the
            // result within 0..1.
            scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01(offset / hidden);
        }
    }
}
