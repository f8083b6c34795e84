/*
 * Shows a set of highlight objects while a UI element is selected and hides them on deselection,
 * optionally keeping them after focus leaves. It follows the active input device: with
 * deselectWithMouse on, mouse input keeps the highlight off. If a group is set, it is told of each
 * selection so that its other members are deselected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valrovel.View.Elements
{
    public class UISelectHighlighter : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [Header("Highlighting")]
        [SerializeField] private GameObject[] objects;
        [SerializeField] private UISelectHighlightGroup group;
        [SerializeField] private bool preserveSelection;

        [Header("Settings")]
        [SerializeField] private bool deselectWithMouse = true;

        private ActiveInputDeviceTracker.SourceType lastSource;
        /// <summary>
        /// The wanted highlight state, which OnEnable and input source changes apply again.
        /// </summary>
        private bool selected;


        private void Awake()
        {
            if (group != null)
            {
                group.Register(this);
            }
        }

        private void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
        {
            // lastSource is updated only here, so Select judges the device by the last switch
            // event received.
            lastSource = source;

            if (source == ActiveInputDeviceTracker.SourceType.Mouse && deselectWithMouse)
            {
                Deselect();
                return;
            }

            if (selected)
            {
                Select();
            }
            else
            {
                Deselect();
            }
        }

        public void Select()
        {
            selected = true;

            // Under mouse input the request is dropped at once: Deselect hides the objects and
            // clears selected again.
            if (lastSource == ActiveInputDeviceTracker.SourceType.Mouse && deselectWithMouse)
            {
                Deselect();
                return;
            }

            foreach (var obj in objects)
            {
                if (obj == null) continue;

                obj.SetActive(true);
            }

            if (group != null)
            {
                // The group is notified after the objects are shown so that it can deselect the
                // other members.
                group.NotifySelection(this);
            }
        }

        public void Deselect()
        {
            selected = false;

            foreach (var obj in objects)
            {
                if (obj == null) continue;

                obj.SetActive(false);
            }
        }

        public void OnEnable()
        {
            if (MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance != null)
            {
                MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched += OnSourceSwitched;
            }

            if (selected)
            {
                Select();
            }
            else
            {
                Deselect();
            }
        }

        public void OnDisable()
        {
            if (MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance != null)
            {
                MonoBehaviourSingleton<ActiveInputDeviceTracker>.instance.OnSourceSwitched -= OnSourceSwitched;
            }

            // Clearing the state means a re-enabled highlighter starts hidden until it is selected
            // again.
            selected = false;
        }

        public void OnSelect(BaseEventData eventData)
        {
            Select();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // With preserveSelection on, the highlight stays after focus leaves, until Deselect is
            // called directly or by the group.
            if (preserveSelection)
            {
                return;
            }

            Deselect();
        }
    }
}
