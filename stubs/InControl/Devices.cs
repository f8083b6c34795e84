// Stand-in for the InControl input plug-in (InControl): devices and the manager, which updates the player actions each frame; no device is ever attached.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    /// <summary>One button or axis of a device; with nothing attached it reads zero.</summary>
    public class InputControl
    {
        public InputControlType Target { get; }
        public float Value { get; internal set; }
        public float LastValue { get; internal set; }
        public bool IsPressed => Value != 0f;
        public bool WasPressed => Value != 0f && LastValue == 0f;
        public bool WasReleased => Value == 0f && LastValue != 0f;

        public InputControl(InputControlType target)
        {
            Target = target;
        }

        public static implicit operator bool(InputControl control) => control != null && control.IsPressed;
        public static implicit operator float(InputControl control) => control != null ? control.Value : 0f;
    }

    public class InputDevice
    {
        /// <summary>The detached device that stands in when no controller is present.</summary>
        public static readonly InputDevice Null = new InputDevice("None");

        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public string Name { get; }
        public bool IsAttached { get; internal set; }
        public float VibrationStrength { get; private set; }

        public InputDevice(string name)
        {
            Name = name;
        }

        public InputControl GetControl(InputControlType type)
        {
            InputControl control;
            if (!controls.TryGetValue(type, out control))
                controls[type] = control = new InputControl(type);
            return control;
        }

        public InputControl this[InputControlType type] => GetControl(type);

        public bool AnyButtonIsPressed
        {
            get
            {
                foreach (var control in controls.Values)
                    if (control.IsPressed) return true;
                return false;
            }
        }

        public bool AnyButtonWasPressed
        {
            get
            {
                foreach (var control in controls.Values)
                    if (control.WasPressed) return true;
                return false;
            }
        }

        public InputControl Action1 => GetControl(InputControlType.Action1);
        public InputControl Action2 => GetControl(InputControlType.Action2);
        public InputControl Action3 => GetControl(InputControlType.Action3);
        public InputControl Action4 => GetControl(InputControlType.Action4);

        /// <summary>Stores the requested rumble; there is no motor to drive.</summary>
        public void Vibrate(float intensity)
        {
            VibrationStrength = intensity;
        }

        public void Vibrate(float leftIntensity, float rightIntensity)
        {
            VibrationStrength = Math.Max(leftIntensity, rightIntensity);
        }

        public void StopVibration()
        {
            VibrationStrength = 0f;
        }
    }

    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();


        public static bool Enabled { get; set; } = true;

        /// <summary>No device is attached, so this is always the detached null device.</summary>
        public static InputDevice ActiveDevice => InputDevice.Null;

        static readonly List<PlayerActionSet> playerActionSets = new List<PlayerActionSet>();

        internal static void AttachPlayerActionSet(PlayerActionSet playerActionSet) => playerActionSets.Add(playerActionSet);

        internal static void DetachPlayerActionSet(PlayerActionSet playerActionSet) => playerActionSets.Remove(playerActionSet);

        /// <summary>Once a frame, before the scripts update (as the manager object does): the actions read their bindings.</summary>
        internal static void Update()
        {
            foreach (var playerActionSet in playerActionSets.ToArray()) playerActionSet.Update();
        }
    }
}
