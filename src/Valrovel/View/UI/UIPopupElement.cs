using System;
using UnityEngine;

namespace Valrovel.View
{
    /// <summary>
    /// Base of every popup. The UIStateController queues opened popups by Priority (highest first)
    /// and shows one at a time; while shown, the popup takes the UI actions before any element.
    /// </summary>
    public class UIPopupElement : MonoBehaviour
    {
        [SerializeField] protected Animator animator;
        public LocalisationVariables variables;

        private readonly InputActions input = new InputActions();

        public UIStateController controller { get; private set; }
        public UIPopupElement prefab { get; set; }

        /// <summary>
        /// Popups of higher priority are shown first.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// True from being shown until closed.
        /// </summary>
        public bool open { get; private set; }

        public virtual void Initialise(UIStateController controller)
        {
            this.controller = controller;

            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (variables == null)
            {
                variables = GetComponent<LocalisationVariables>() ?? gameObject.AddComponent<LocalisationVariables>();
            }
        }

        /// <summary>
        /// Called by the controller when the popup comes to the front.
        /// </summary>
        public void Show()
        {
            open = true;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            OnAnimatorInitialised();
            OnFocused();
        }

        protected virtual void OnAnimatorInitialised()
        {
        }

        protected virtual void OnFocused()
        {
        }

        protected virtual void PlayClose()
        {
        }

        /// <summary>
        /// Closes the popup, then runs the action; with refreshPopups the next queued popup shows.
        /// </summary>
        public void Close(bool refreshPopups = true, Action action = null)
        {
            if (open)
            {
                open = false;
                PlayClose();
                gameObject.SetActive(false);
            }

            controller.OnClosed(this, refreshPopups);
            action?.Invoke();
        }

        protected void SetAction(UIAction action, Action callback, UIActionSet.ETriggerType triggerType = UIActionSet.ETriggerType.Down)
        {
            input.SetAction(action, callback, (int)triggerType);
        }

        protected void ClearActions()
        {
            input.ClearActions();
        }

        public virtual bool OnActionTriggered(object action, UIActionSet.ETriggerType triggerType)
        {
            return open && input.OnActionTriggered(action, 0, triggerType);
        }
    }
}
