/*
 * Wraps a Unity toggle as an options row that sends its on or off state to a callback from the
 * caller. It also records a previous state so the options screen can detect edits, undo them or
 * reset to a default.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class OptionsScreenToggle : OptionsScreenInteractable
    {
        [Space]
        [SerializeField]
        private Toggle toggle;

        private bool defaultState;
        private bool previousState;
        private UnityAction<bool> onValueChangedAction;

        public void Setup(bool initialState, Action<bool> onValueChanged, bool defaultState = false)
        {
            this.defaultState = defaultState;
            // Kept as one delegate instance so SetValue can remove and re-add exactly this
            // listener.
            onValueChangedAction = new UnityAction<bool>(onValueChanged);
            toggle.isOn = initialState;
            toggle.onValueChanged.AddListener(onValueChangedAction);
            previousState = initialState;
        }

        public void SetValue(bool isEnabled)
        {
            // Detaching the listener first lets outside code set the state without firing the
            // settings callback.
            toggle.onValueChanged.RemoveListener(onValueChangedAction);
            toggle.isOn = isEnabled;
            toggle.onValueChanged.AddListener(onValueChangedAction);
        }

        public override void Confirm()
        {
            // Flips the state through isOn, so the callback fires just as it would for a click.
            toggle.isOn = !toggle.isOn;
            AudioManager.Instance.Play(AudioClipId.UI_SFX_PositiveSelect);
        }

        public override void RestoreDefault()
        {
            toggle.isOn = defaultState;
        }

        public override void RecordPrevious()
        {
            previousState = toggle.isOn;
        }

        public override bool HasChanged()
        {
            return toggle.isOn != previousState;
        }

        public override void RestorePrevious()
        {
            toggle.isOn = previousState;
        }
    }
}
