/*
 * Invokes a serialized UnityEvent whenever the element's state controller triggers the chosen
 * UIAction while the element is Active. It subscribes in Update, once, on the first frame that the
 * controller exists.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Valrovel.View
{
    [RequireComponent(typeof(UIViewElement))]
    public class TESTActionListener : MonoBehaviour
    {
        public UIAction action;

        public Event @event;

        private UIViewElement element;

        private bool inited = false;

        private void Awake()
        {
            this.element = GetComponent<UIViewElement>();
        }

        private void Update()
        {
            if (!this.inited && this.element.controller != null)
            {
                this.inited = true;
                UIStateController controller = this.element.controller;
                controller.OnActionTriggered += HandleActionTriggered;
            }
        }

        private void HandleActionTriggered(object triggeredAction)
        {
            // Equals compares the boxed action with the configured one. Other actions, and
            // triggers while the element is not Active, are ignored.
            if (triggeredAction.Equals(this.action) && this.element.state == UIViewElement.State.Active) 
            {
                this.@event.Invoke();
            }
        }

        [Serializable]
        public class Event : UnityEvent { }
    }
}
