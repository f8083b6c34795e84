/*
 * Runs the UnityEvent of each configured entry when the sibling UIViewElement's controller
 * triggers that entry's action while the element is in its HoverDisable state. Update waits until
 * the element has a controller and then subscribes once.
 */
namespace Valrovel.View
{
    using UnityEngine;

    /// <summary>
    /// RequireComponent guarantees the UIViewElement that Awake fetches.
    /// </summary>
    [RequireComponent(typeof(UIViewElement))]
    public class ElementActionListener : MonoBehaviour {
        private UIViewElement element;
        private bool          inited;

        public Entry[]        entries;

        void Awake()
        {
            element = GetComponent<UIViewElement>();
        }

        private void Initialise()
        {
            for (int i = 0; i < entries.Length; i++) {
                // Copying into a local inside the loop body gives each handler its own entry;
                // capturing i instead would leave all handlers sharing one index.
                Entry entry = entries[i];

                element.controller.OnActionTriggered +=
                    delegate (object data) {
                        if (data.Equals(entry.action)
                                && element.state == UIViewElement.State.HoverDisable) {
                            entry.@event.Invoke();
                        }
                    };
            }
        }

        void Update()
        {
            if (!inited && element.controller != null) {
                Initialise();
                inited = true;
            }
        }

        [System.Serializable]
        public class Event : UnityEngine.Events.UnityEvent { }

        [System.Serializable]
        public class Entry
        {
            public UIAction action;
            public Event    @event;
        }
    }
}
