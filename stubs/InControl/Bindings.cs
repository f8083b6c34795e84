// Stand-in for the InControl input plug-in (InControl): binding sources (keys read from the engine's Input, mouse, device controls) and listen options.
using System;
using System.Collections.Generic;
using System.Linq;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        public abstract BindingSourceType BindingSourceType { get; }

        /// <summary>The text Save writes for this binding; Parse reads it back.</summary>
        internal abstract string Code { get; }

        /// <summary>A source with nothing attached reads zero.</summary>
        public virtual float GetValue(InputDevice device) => 0f;

        public bool GetState(InputDevice device) => GetValue(device) != 0f;

        public PlayerAction BoundTo { get; internal set; }

        public bool Equals(BindingSource other) => !ReferenceEquals(other, null) && other.Code == Code;

        public override bool Equals(object obj) => Equals(obj as BindingSource);

        public override int GetHashCode() => Code.GetHashCode();

        public static bool operator ==(BindingSource a, BindingSource b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(BindingSource a, BindingSource b) => !(a == b);

        public override string ToString() => Name;

        internal static BindingSource Parse(string code)
        {
            var split = code.IndexOf(':');
            if (split < 0) return null;
            var kind = code.Substring(0, split);
            var value = code.Substring(split + 1);
            try
            {
                switch (kind)
                {
                    case "Key":
                        return new KeyBindingSource(value.Split('+').Select(k => (Key)Enum.Parse(typeof(Key), k)).ToArray());
                    case "Mouse":
                        return new MouseBindingSource((Mouse)Enum.Parse(typeof(Mouse), value));
                    case "Device":
                        return new DeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), value));
                }
            }
            catch (ArgumentException)
            {
            }
            return null;
        }
    }

    /// <summary>Up to a few keys that must be held together.</summary>
    public struct KeyCombo : IEquatable<KeyCombo>
    {
        Key[] includes;

        public KeyCombo(params Key[] keys)
        {
            includes = keys != null ? keys.Where(k => k != Key.None).ToArray() : new Key[0];
        }

        public int IncludeCount => includes != null ? includes.Length : 0;

        public Key GetInclude(int index) => index >= 0 && index < IncludeCount ? includes[index] : Key.None;

        public void Clear()
        {
            includes = new Key[0];
        }

        public bool Equals(KeyCombo other) => (includes ?? new Key[0]).SequenceEqual(other.includes ?? new Key[0]);

        public override bool Equals(object obj) => obj is KeyCombo other && Equals(other);

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool operator ==(KeyCombo a, KeyCombo b) => a.Equals(b);

        public static bool operator !=(KeyCombo a, KeyCombo b) => !a.Equals(b);

        public override string ToString() => IncludeCount == 0 ? "" : string.Join(" + ", includes);
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyCombo Control { get; protected set; }

        public KeyBindingSource(KeyCombo keyCombo)
        {
            Control = keyCombo;
        }

        public KeyBindingSource(params Key[] keys)
        {
            Control = new KeyCombo(keys);
        }

        /// <summary>1 while every key of the combo is held.</summary>
        public override float GetValue(InputDevice device)
        {
            if (Control.IncludeCount == 0) return 0f;
            for (int i = 0; i < Control.IncludeCount; i++)
                if (!Array.Exists(KeyCodes(Control.GetInclude(i)), UnityEngine.Input.GetKey)) return 0f;
            return 1f;
        }

        /// <summary>The first key pressed down this frame, if any.</summary>
        internal static KeyBindingSource Pressed()
        {
            foreach (Key key in Enum.GetValues(typeof(Key)))
                if (key != Key.None && Array.Exists(KeyCodes(key), UnityEngine.Input.GetKeyDown)) return new KeyBindingSource(key);
            return null;
        }

        static readonly Dictionary<Key, UnityEngine.KeyCode[]> keyCodes = new Dictionary<Key, UnityEngine.KeyCode[]>();

        static readonly Dictionary<string, string> engineNames = new Dictionary<string, string>
        {
            { "Backquote", "BackQuote" }, { "ExclamationMark", "Exclaim" }, { "LeftBrace", "LeftCurlyBracket" }, { "RightBrace", "RightCurlyBracket" },
            { "LessThan", "Less" }, { "GreaterThan", "Greater" }, { "QuestionMark", "Question" }
        };

        /// <summary>
        /// The engine key codes a key reads, as the plug-in's keyboard provider maps them: by name, the digit keys as
        /// Alpha and the pad keys as Keypad codes, a modifier as either of its left and right keys.
        /// </summary>
        static UnityEngine.KeyCode[] KeyCodes(Key key)
        {
            if (keyCodes.TryGetValue(key, out var found)) return found;
            string name = key.ToString();
            if (name == "Shift" || name == "Alt" || name == "Command" || name == "Control") name = "Left" + name + ",Right" + name;
            else if (name.Length == 4 && name.StartsWith("Key")) name = "Alpha" + name.Substring(3);
            else if (name.StartsWith("Pad")) name = "Keypad" + name.Substring(3);
            else if (engineNames.TryGetValue(name, out var engineName)) name = engineName;
            return keyCodes[key] = name.Split(',').Select(n => (UnityEngine.KeyCode)Enum.Parse(typeof(UnityEngine.KeyCode), n)).ToArray();
        }

        public override string Name => Control.ToString();
        public override string DeviceName => "Keyboard";
        public override BindingSourceType BindingSourceType => BindingSourceType.KeyBindingSource;

        internal override string Code
        {
            get
            {
                var keys = new string[Control.IncludeCount];
                for (int i = 0; i < keys.Length; i++) keys[i] = Control.GetInclude(i).ToString();
                return "Key:" + string.Join("+", keys);
            }
        }
    }

    /// <summary>
    /// GetValue is not overridden here, so a mouse binding always reads zero through the base
    /// class; in InControl it reads the bound mouse button, movement or scroll.
    /// </summary>
    public class MouseBindingSource : BindingSource
    {
        public Mouse Control { get; protected set; }

        public MouseBindingSource(Mouse mouseControl)
        {
            Control = mouseControl;
        }

        public override string Name => Control.ToString();
        public override string DeviceName => "Mouse";
        public override BindingSourceType BindingSourceType => BindingSourceType.MouseBindingSource;
        internal override string Code => "Mouse:" + Control;
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; protected set; }

        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public override string Name => Control.ToString();
        public override string DeviceName => "Controller";
        public override BindingSourceType BindingSourceType => BindingSourceType.DeviceBindingSource;
        internal override string Code => "Device:" + Control;

        public override float GetValue(InputDevice device) => device != null ? device.GetControl(Control).Value : 0f;
    }

    /// <summary>What a binding listen accepts, and the callbacks it makes.</summary>
    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeKeys = true;
        public bool AllowDuplicateBindingsPerSet;
        public bool RejectRedundantBindings;
        public BindingSource ReplaceBinding;

        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
        public Action<PlayerAction> OnBindingEnded;
    }
}
