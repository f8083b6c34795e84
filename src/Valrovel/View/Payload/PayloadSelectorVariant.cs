/*
 * One toggle in the variant row: Set binds it to a variation and icon and turns it off, and
 * turning it on reports the variation to the owner's callback unless callbacks are blocked.
 */
using System;
using Valrovel.Model.PayloadVariation;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View.Payload
{
    public class PayloadSelectorVariant : MonoBehaviour
    {
        [Header("Icon")]
        [SerializeField] private Image icon;

        [Header("Interaction")]
        [SerializeField] private Toggle toggle;
        
        private Action<IPayloadVariation> callback;
        private bool blockCallback;
        
        public IPayloadVariation Variant { get; private set; }

        /// <summary>
        /// Listeners run in the order added: FireCallback sees the old blocking flag, then
        /// FixCallbacks copies the toggle's new value into it, so after the toggle turns on its
        /// callback stays blocked until it turns off again.
        /// </summary>
        public void Initialise(Action<IPayloadVariation> callback)
        {
            this.callback = callback;
            toggle.onValueChanged.AddListener(FireCallback);
            toggle.onValueChanged.AddListener(FixCallbacks);
        }

        public void Set(IPayloadVariation variant, int index)
        {
            Variant = variant;
            icon.sprite = ViewData.GetPayloadVariantIcon(index);
            toggle.isOn = false;
        }

        public void SetInteractable(bool interactable)
        {
            toggle.interactable = interactable;
        }

        public PayloadSelectorVariant Select(bool blockCallback = false)
        {
            this.blockCallback = blockCallback;
            
            // Turning on a toggle that is already on changes nothing, so the callback is called
            // directly instead.
            if (toggle.isOn)
                FireCallback(true);
            else
                toggle.SelectAndSetOn();

            return this;
        }

        public void SetCallbacksBlocked(bool blockCallback)
        {
            this.blockCallback = blockCallback;
        }

        public void FixCallbacks(bool callbacks = true)
        {
            blockCallback = callbacks;
        }

        private void FireCallback(bool isOn)
        {
            if (isOn && callback != null && !blockCallback)
            {
                callback(Variant);
            }
        }
    }
}
