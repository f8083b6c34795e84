/*
 * Publishes, as localisation variables, an inline TextMeshPro sprite for every UIAction, so
 * localised text can show the input glyph for an action. It rebuilds the list when the view
 * controller's action set changes, polled each frame in Update, and when the active input device
 * switches.
 */
using UnityEngine;

namespace Valrovel.View
{
    public class ActionSetToVariables : MonoBehaviour
    {
        [SerializeField] private UIViewElement element;
        [SerializeField] private LocalisationVariables variables;

        /// <summary>
        /// UIAction member names, read once in Awake.
        /// </summary>
        private string[] actions;
        /// <summary>
        /// Flat key/value array with two slots per action: the key at 2i and the sprite tag at
        /// 2i+1. For example, the action at index 2 fills slots 4 and 5.
        /// </summary>
        private string[] mapping;

        /// <summary>
        /// The action set used for the last rebuild. Update compares the reference to spot a
        /// change.
        /// </summary>
        private UIActionSet prev;

        private void Awake()
        {
            actions = System.Enum.GetNames(typeof(UIAction));
            mapping = new string[actions.Length * 2];

            // The handler is removed in OnDestroy, so the tracker keeps no reference to a
            // destroyed component.
            ActiveInputDeviceTracker.instance.OnSourceSwitched += OnSourceSwitched;
        }

        private void OnDestroy()
        {
            ActiveInputDeviceTracker.instance.OnSourceSwitched -= OnSourceSwitched;
        }

        private void OnSourceSwitched(ActiveInputDeviceTracker.SourceType source)
        {
            // The action set is the same, but the glyph for each input depends on the device type,
            // so the strings are rebuilt.
            Refresh();
        }

        private void Update()
        {
            if (element.controller == null || element.controller.actionSet == null)
            {
                return;
            }

            if (prev != element.controller.actionSet)
            {
                this.Refresh();
            }
        }

        private void Refresh()
        {
            if (element.controller == null || element.controller.actionSet == null)
            {
                return;
            }

            // Stored before the loop so that Update sees no change on the next frame.
            prev = element.controller.actionSet;

            for (int i = 0; i < actions.Length; i++)
            {
                // The action set gives the input name bound to the action, and the mapping turns
                // that into a sprite name in the input sprite font.
                string inputName = prev.GetGlyph(actions[i]);
                string glyph = InputNameToGlyphMapping.instance.GetTMPGlyph(inputName);
                mapping[i * 2] = $"action__{actions[i]}";
                mapping[i * 2 + 1] = $"<sprite=\"Font_Sprites_Input\" name=\"{glyph}\">";
            }

            // The whole array is pushed in one call, even for actions whose glyph did not change.
            this.variables.Set(mapping);
        }
    }
}
