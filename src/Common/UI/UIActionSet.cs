using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;

/// <summary>
/// A set of UI input bindings (an asset under Resources/ActionSets). Each button entry names an
/// action (a UIAction name) and the keys bound to it; each stick entry names a two-axis action and
/// the keys for its four directions. Initialise builds the live InControl actions from them.
/// </summary>
public class UIActionSet : ScriptableObject
{
    /// <summary>
    /// How an element wants an action delivered.
    /// </summary>
    public enum EInput
    {
        Down,
        Up,
        Tap,
        Hold,
        LongHold,
        Scroll_Delta,
        Held_Direction_Positive
    }

    /// <summary>
    /// How an action was raised; matches EInput member for member.
    /// </summary>
    public enum ETriggerType
    {
        Down,
        Up,
        Tap,
        Hold,
        LongHold,
        Scroll_Delta,
        Held_Direction_Positive
    }

    [Serializable]
    public class ButtonEntry
    {
        public string action;
        public Key[] keys;
        public string glyph;

        [NonSerialized]
        public PlayerAction playerAction;

        /// <summary>
        /// The input name of the first key, e.g. "KBAM_Escape", or the entry's own glyph name.
        /// </summary>
        public string GetGlyph()
        {
            if (!string.IsNullOrEmpty(glyph))
            {
                return glyph;
            }

            Key key = keys != null ? keys.FirstOrDefault(k => k != Key.None) : Key.None;
            return key == Key.None ? null : "KBAM_" + CachedToString(key);
        }
    }

    [Serializable]
    public class StickEntry
    {
        public string action;
        public string glyph;
        public Key left;
        public Key right;
        public Key down;
        public Key up;

        [NonSerialized]
        public PlayerTwoAxisAction playerAction;

        public string GetGlyph()
        {
            return glyph;
        }
    }

    /// <summary>
    /// The InControl set that owns the live actions.
    /// </summary>
    private class Actions : PlayerActionSet
    {
        public PlayerAction Add(string name)
        {
            return CreatePlayerAction(name);
        }

        public PlayerTwoAxisAction AddStick(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up)
        {
            return CreateTwoAxisPlayerAction(left, right, down, up);
        }
    }

    public ButtonEntry[] buttons = new ButtonEntry[0];
    public StickEntry[] sticks = new StickEntry[0];

    /// <summary>
    /// Set by an input handler that used this frame's input, so scene input ignores it; the scene
    /// clears it at the end of the frame.
    /// </summary>
    public bool InputConsumedThisFrame { get; set; }

    private static readonly Dictionary<object, string> cachedStrings = new Dictionary<object, string>();

    private Actions actions;
    private PlayerAction listening;

    public bool Initialised => actions != null;

    public static string CachedToString(object value)
    {
        if (value == null)
        {
            return null;
        }

        if (!cachedStrings.TryGetValue(value, out string text))
        {
            text = value.ToString();
            cachedStrings[value] = text;
        }

        return text;
    }

    public void Initialise()
    {
        actions?.Destroy();
        actions = new Actions();

        // The asset's keys are the actions' default bindings, which ResetBindings puts back.
        foreach (ButtonEntry entry in buttons)
        {
            entry.playerAction = actions.Add(entry.action);
            foreach (Key key in entry.keys ?? new Key[0])
            {
                Bind(entry.playerAction, key);
            }
        }

        foreach (StickEntry entry in sticks)
        {
            PlayerAction left = Bind(actions.Add(entry.action + "_Left"), entry.left);
            PlayerAction right = Bind(actions.Add(entry.action + "_Right"), entry.right);
            PlayerAction down = Bind(actions.Add(entry.action + "_Down"), entry.down);
            PlayerAction up = Bind(actions.Add(entry.action + "_Up"), entry.up);
            entry.playerAction = actions.AddStick(left, right, down, up);
        }
    }

    private static PlayerAction Bind(PlayerAction action, Key key)
    {
        if (key != Key.None)
        {
            action.AddDefaultBinding(key);
        }

        return action;
    }

    private static void BindKeys(ButtonEntry entry)
    {
        entry.playerAction.ClearBindings();
        foreach (Key key in entry.keys ?? new Key[0])
        {
            if (key != Key.None)
            {
                entry.playerAction.AddBinding(new KeyBindingSource(key));
            }
        }
    }

    /// <summary>
    /// Applies saved custom bindings: each key is one action name or several joined by ';'.
    /// </summary>
    public void ApplyBindings(Dictionary<string, Key[]> bindings)
    {
        if (bindings == null)
        {
            return;
        }

        foreach (var pair in bindings)
        {
            foreach (string action in pair.Key.Split(';'))
            {
                ButtonEntry entry = GetButtonAction(action);
                if (entry == null)
                {
                    continue;
                }

                entry.keys = pair.Value.ToArray();
                if (entry.playerAction != null)
                {
                    BindKeys(entry);
                }
            }
        }
    }

    public ButtonEntry GetButtonAction(string action)
    {
        if (!Initialised)
        {
            Initialise();
        }

        return Array.Find(buttons, b => b.action == action);
    }

    public StickEntry GetStickAction(string action)
    {
        return Array.Find(sticks, s => s.action == action);
    }

    public bool WasPressed(object action)
    {
        PlayerAction playerAction = GetButtonAction(CachedToString(action))?.playerAction;
        return playerAction != null && playerAction.WasPressed;
    }

    public bool IsPressed(object action)
    {
        PlayerAction playerAction = GetButtonAction(CachedToString(action))?.playerAction;
        return playerAction != null && playerAction.IsPressed;
    }

    public bool WasReleased(object action)
    {
        PlayerAction playerAction = GetButtonAction(CachedToString(action))?.playerAction;
        return playerAction != null && playerAction.WasReleased;
    }

    /// <summary>
    /// The stick's direction; an action bound to buttons only gives the button's press on x.
    /// </summary>
    public Vector2 GetDirection(object action)
    {
        string name = CachedToString(action);
        StickEntry stick = GetStickAction(name);
        if (stick != null && stick.playerAction != null)
        {
            return stick.playerAction.Value;
        }

        PlayerAction playerAction = GetButtonAction(name)?.playerAction;
        return playerAction != null ? new Vector2(playerAction.Value, 0f) : Vector2.zero;
    }

    /// <summary>
    /// The input name to show for an action, looked up in the glyph mapping.
    /// </summary>
    public string GetGlyph(string action)
    {
        ButtonEntry button = GetButtonAction(action);
        if (button != null)
        {
            return button.GetGlyph();
        }

        return GetStickAction(action)?.GetGlyph();
    }

    /// <summary>
    /// Listens for the next key for the actions, replacing their binding of key.
    /// </summary>
    public void RebindButton(object[] actionNames, Key key, Action<PlayerAction, BindingSource> onAccepted, Action<PlayerAction, BindingSource, BindingSourceRejectionType> onRejected, Func<BindingSource, bool> filter)
    {
        Listen(actionNames, new KeyBindingSource(key), onAccepted, onRejected, filter);
    }

    /// <summary>
    /// Listens for the next key for the actions, adding it as a new binding.
    /// </summary>
    public void AddNewBinding(object[] actionNames, Action<PlayerAction, BindingSource> onAccepted, Action<PlayerAction, BindingSource, BindingSourceRejectionType> onRejected, Func<BindingSource, bool> filter)
    {
        Listen(actionNames, null, onAccepted, onRejected, filter);
    }

    private void Listen(object[] actionNames, BindingSource replacing, Action<PlayerAction, BindingSource> onAccepted, Action<PlayerAction, BindingSource, BindingSourceRejectionType> onRejected, Func<BindingSource, bool> filter)
    {
        ButtonEntry[] entries = Entries(actionNames);
        if (entries.Length == 0)
        {
            return;
        }

        listening = entries[0].playerAction;
        listening.ListenOptions = new BindingListenOptions
        {
            IncludeControllers = false,
            IncludeKeys = true,
            ReplaceBinding = replacing,
            // A key the filter refuses (one bound elsewhere) goes through the rejection path as a duplicate in the set.
            OnBindingFound = (action, binding) =>
            {
                if (filter == null || filter(binding))
                {
                    return true;
                }

                onRejected?.Invoke(action, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
                return false;
            },
            OnBindingAdded = (action, binding) =>
            {
                // The other actions of the row take the same keys as the first.
                foreach (ButtonEntry entry in entries)
                {
                    entry.keys = Keys(action);
                    if (entry.playerAction != action)
                    {
                        BindKeys(entry);
                    }
                }

                onAccepted?.Invoke(action, binding);
            },
            OnBindingRejected = (action, binding, reason) => onRejected?.Invoke(action, binding, reason)
        };

        if (replacing != null)
        {
            listening.ListenForBindingReplacing(replacing);
        }
        else
        {
            listening.ListenForBinding();
        }
    }

    public void CancelRebind(object action)
    {
        PlayerAction playerAction = GetButtonAction(CachedToString(action))?.playerAction;
        playerAction?.StopListeningForBinding();
        if (listening == playerAction)
        {
            listening = null;
        }
    }

    public void RemoveBinding(object[] actionNames, Key key, Action onRemoved)
    {
        foreach (ButtonEntry entry in Entries(actionNames))
        {
            entry.keys = entry.keys.Where(k => k != key).ToArray();
            BindKeys(entry);
        }

        onRemoved?.Invoke();
    }

    public void ReplaceBinding(object[] actionNames, Key oldKey, Key newKey, Action<PlayerAction> onReplaced)
    {
        ButtonEntry[] entries = Entries(actionNames);
        foreach (ButtonEntry entry in entries)
        {
            List<Key> keys = entry.keys.ToList();
            int index = keys.IndexOf(oldKey);
            if (index >= 0 && oldKey != Key.None)
            {
                keys[index] = newKey;
            }
            else
            {
                keys.Add(newKey);
            }

            entry.keys = keys.ToArray();
            BindKeys(entry);
        }

        if (entries.Length > 0)
        {
            onReplaced?.Invoke(entries[0].playerAction);
        }
    }

    private ButtonEntry[] Entries(object[] actionNames)
    {
        return actionNames.Select(a => GetButtonAction(CachedToString(a))).Where(e => e != null).ToArray();
    }

    private static Key[] Keys(PlayerAction action)
    {
        return action.Bindings.OfType<KeyBindingSource>().Select(b => b.Control.GetInclude(0)).ToArray();
    }
}
