using System;
using System.Collections.Generic;

namespace Valrovel.View
{
    /// <summary>
    /// The actions an element or popup answers: an action maps to callbacks, each for an input type
    /// and optionally only in some modes.
    /// </summary>
    public class InputActions
    {
        private class Binding
        {
            public Action callback;
            public int input;
            public int[] modes;
        }

        private readonly Dictionary<string, List<Binding>> bindings = new Dictionary<string, List<Binding>>();

        /// <summary>
        /// An action is known by its UIAction name; a number is taken as the UIAction of that value.
        /// </summary>
        private static string Key(object action)
        {
            return action is int value ? UIActionSet.CachedToString((UIAction)value) : UIActionSet.CachedToString(action);
        }

        public void SetAction(object action, Action callback)
        {
            SetAction(action, callback, (int)UIActionSet.EInput.Down);
        }

        /// <summary>
        /// Replaces what the action did for this input type in these modes (no modes: every mode).
        /// </summary>
        public void SetAction(object action, Action callback, int input, params int[] modes)
        {
            string key = Key(action);
            if (!bindings.TryGetValue(key, out List<Binding> list))
            {
                list = new List<Binding>();
                bindings.Add(key, list);
            }

            list.RemoveAll(b => b.input == input && (b.modes.Length == 0 || modes.Length == 0 || Array.Exists(b.modes, m => Array.IndexOf(modes, m) >= 0)));
            list.Add(new Binding { callback = callback, input = input, modes = modes });
        }

        public void ClearAction(object action)
        {
            bindings.Remove(Key(action));
        }

        public void ClearActions()
        {
            bindings.Clear();
        }

        /// <summary>
        /// Calls what the action does for this trigger in this mode; true if something answered.
        /// </summary>
        public bool OnActionTriggered(object action, int mode, UIActionSet.ETriggerType triggerType)
        {
            if (action == null || !bindings.TryGetValue(Key(action), out List<Binding> list))
            {
                return false;
            }

            Binding binding = list.Find(b => b.input == (int)triggerType && (b.modes.Length == 0 || Array.IndexOf(b.modes, mode) >= 0));
            if (binding == null)
            {
                return false;
            }

            binding.callback?.Invoke();
            return true;
        }
    }

    /// <summary>
    /// Takes every UI action in place of the elements and popups while set on the controller.
    /// </summary>
    public interface IInputActionsOverride
    {
        bool OnActionTriggered(object action, UIActionSet.ETriggerType triggerType);
    }
}
