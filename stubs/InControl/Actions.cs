// Stand-in for the InControl input plug-in (InControl): player actions and action sets with their bindings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        readonly List<BindingSource> defaultBindings = new List<BindingSource>();
        readonly List<BindingSource> bindings = new List<BindingSource>();

        public string Name { get; }
        public PlayerActionSet Owner { get; }
        public BindingListenOptions ListenOptions { get; set; }
        public bool IsListeningForBinding { get; private set; }
        /// <summary>
        /// Nothing here assigns this, so it stays BindingSourceType.None; in InControl it holds the
        /// type of the binding that last gave input.
        /// </summary>
        public BindingSourceType LastInputType { get; private set; }
        public bool Enabled { get; set; } = true;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            if (owner != null) owner.AddPlayerAction(this);
        }

        public ReadOnlyCollection<BindingSource> Bindings => bindings.AsReadOnly();

        /// <summary>The strongest of the bindings' values at this frame's update.</summary>
        public float Value { get; private set; }

        public float LastValue { get; private set; }
        public bool IsPressed => Value != 0f;
        public bool WasPressed => IsPressed && LastValue == 0f;
        public bool WasReleased => !IsPressed && LastValue != 0f;

        public static implicit operator bool(PlayerAction action) => action != null && action.IsPressed;

        public void AddDefaultBinding(params Key[] keys) => AddDefaultBinding(new KeyBindingSource(keys));

        public void AddDefaultBinding(KeyCombo keyCombo) => AddDefaultBinding(new KeyBindingSource(keyCombo));

        public void AddDefaultBinding(Mouse control) => AddDefaultBinding(new MouseBindingSource(control));

        public void AddDefaultBinding(InputControlType control) => AddDefaultBinding(new DeviceBindingSource(control));

        public bool AddDefaultBinding(BindingSource binding)
        {
            if (binding == null || defaultBindings.Contains(binding)) return false;
            defaultBindings.Add(binding);
            return AddBinding(binding);
        }

        public bool AddBinding(BindingSource binding)
        {
            if (binding == null || bindings.Contains(binding)) return false;
            binding.BoundTo = this;
            bindings.Add(binding);
            return true;
        }

        public bool ReplaceBinding(BindingSource findBinding, BindingSource withBinding)
        {
            var index = bindings.IndexOf(findBinding);
            if (index < 0 || withBinding == null) return false;
            withBinding.BoundTo = this;
            bindings[index] = withBinding;
            return true;
        }

        public void RemoveBinding(BindingSource binding)
        {
            if (bindings.Remove(binding)) binding.BoundTo = null;
        }

        public bool HasBinding(BindingSource binding) => bindings.Contains(binding);

        public void ClearBindings()
        {
            foreach (var binding in bindings) binding.BoundTo = null;
            bindings.Clear();
        }

        /// <summary>Puts the default bindings back in place of the current ones.</summary>
        public void ResetBindings()
        {
            ClearBindings();
            foreach (var binding in defaultBindings) AddBinding(binding);
        }

        /// <summary>Waits for a key to bind: the next one pressed, taken at the action's update.</summary>
        public void ListenForBinding()
        {
            if (Owner != null)
                foreach (var action in Owner.Actions) action.IsListeningForBinding = false;
            IsListeningForBinding = true;
        }

        /// <summary>Once a frame: the value of the bindings, and a key pressed for a binding listened for.</summary>
        internal void Update()
        {
            LastValue = Value;
            float value = 0f;
            foreach (var binding in bindings)
            {
                var v = binding.GetValue(InputManager.ActiveDevice);
                if (Math.Abs(v) > Math.Abs(value)) value = v;
            }
            Value = Enabled && (Owner == null || Owner.Enabled) ? value : 0f;
            if (IsListeningForBinding) DetectBinding();
        }

        void DetectBinding()
        {
            var options = ListenOptions ?? (Owner != null ? Owner.ListenOptions : null) ?? new BindingListenOptions();
            // Only keyboard keys are detected here, whatever the other options say; InControl also
            // listens for controller and mouse input when the options allow it.
            var binding = options.IncludeKeys ? KeyBindingSource.Pressed() : null;
            if (binding == null) return;
            if (options.OnBindingFound != null && !options.OnBindingFound(this, binding)) return;
            if (HasBinding(binding))
            {
                if (options.RejectRedundantBindings)
                {
                    if (options.OnBindingRejected != null) options.OnBindingRejected(this, binding, BindingSourceRejectionType.DuplicateBindingOnAction);
                    return;
                }
                StopListeningForBinding();
                if (options.OnBindingAdded != null) options.OnBindingAdded(this, binding);
                return;
            }
            if (!options.AllowDuplicateBindingsPerSet && Owner != null && Owner.HasBinding(binding))
            {
                if (options.OnBindingRejected != null) options.OnBindingRejected(this, binding, BindingSourceRejectionType.DuplicateBindingOnActionSet);
                return;
            }
            StopListeningForBinding();
            if (options.ReplaceBinding == null) AddBinding(binding);
            else ReplaceBinding(options.ReplaceBinding, binding);
            if (options.OnBindingAdded != null) options.OnBindingAdded(this, binding);
        }

        public void ListenForBindingReplacing(BindingSource binding)
        {
            var options = ListenOptions ?? (Owner != null ? Owner.ListenOptions : null);
            if (options != null) options.ReplaceBinding = binding;
            ListenForBinding();
        }

        public void StopListeningForBinding()
        {
            if (!IsListeningForBinding) return;
            IsListeningForBinding = false;
            var options = ListenOptions ?? (Owner != null ? Owner.ListenOptions : null);
            if (options != null && options.OnBindingEnded != null) options.OnBindingEnded(this);
        }
    }

    public class PlayerOneAxisAction
    {
        readonly PlayerAction negative;
        readonly PlayerAction positive;

        internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
        {
            this.negative = negative;
            this.positive = positive;
        }

        public float Value => positive.Value - negative.Value;
        public bool IsPressed => Value != 0f;
    }

    public class PlayerTwoAxisAction
    {
        readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
        }

        public float X => positiveX.Value - negativeX.Value;
        public float Y => positiveY.Value - negativeY.Value;
        public Vector2 Value => new Vector2(X, Y);
        public bool IsPressed => X != 0f || Y != 0f;
    }

    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet()
        {
            InputManager.AttachPlayerActionSet(this);
        }

        internal void Update()
        {
            foreach (var action in actions) action.Update();
        }

        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Nothing here reads this: bindings always read InputManager.ActiveDevice. In InControl, a
        /// set whose Device is assigned reads its actions from that device only.
        /// </summary>
        public InputDevice Device { get; set; }
        public BindingSourceType LastInputType { get; protected set; }

        public ReadOnlyCollection<PlayerAction> Actions => actions.AsReadOnly();

        internal void AddPlayerAction(PlayerAction action)
        {
            if (GetPlayerActionByName(action.Name) != null)
                Debug.LogError("An action named " + action.Name + " already exists in this set");
            actions.Add(action);
        }

        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction) =>
            new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);

        public PlayerAction GetPlayerActionByName(string name) => actions.Find(a => a.Name == name);

        public PlayerAction this[string name] => GetPlayerActionByName(name);

        public bool IsListeningForBinding => actions.Exists(a => a.IsListeningForBinding);

        /// <summary>True if any action of this set holds the binding.</summary>
        public bool HasBinding(BindingSource binding) => actions.Exists(a => a.HasBinding(binding));

        public void Reset()
        {
            foreach (var action in actions) action.ResetBindings();
        }

        public void Destroy()
        {
            InputManager.DetachPlayerActionSet(this);
            foreach (var action in actions) action.ClearBindings();
            actions.Clear();
        }

        /// <summary>The bindings of every action, as text that Load reads back.</summary>
        public string Save()
        {
            // The text is JSON that maps each action name to its list of binding codes. InControl
            // instead writes its own binary data as base64, so text saved by one of them does not
            // load in the other.
            var data = new Dictionary<string, List<string>>();
            foreach (var action in actions)
            {
                var codes = new List<string>();
                foreach (var binding in action.Bindings) codes.Add(binding.Code);
                data[action.Name] = codes;
            }
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>Replaces the bindings of each action named in the saved text.</summary>
        public void Load(string data)
        {
            if (string.IsNullOrEmpty(data)) return;
            Dictionary<string, List<string>> saved;
            try
            {
                saved = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(data);
            }
            catch (JsonException e)
            {
                Debug.LogError("Could not load bindings: " + e.Message);
                return;
            }
            if (saved == null) return;
            foreach (var pair in saved)
            {
                var action = GetPlayerActionByName(pair.Key);
                if (action == null) continue;
                action.ClearBindings();
                foreach (var code in pair.Value)
                {
                    var binding = BindingSource.Parse(code);
                    if (binding != null) action.AddBinding(binding);
                }
            }
        }
    }
}
