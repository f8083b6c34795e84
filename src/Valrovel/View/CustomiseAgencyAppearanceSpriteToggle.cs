/*
 * A pooled icon toggle in the appearance picker that remembers an id and reports it to a callback
 * when the toggle is turned on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{

    public class CustomiseAgencyAppearanceSpriteToggle : MonoBehaviour
    {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Toggle toggle;

        /// <summary>
        /// Null for the entry that stands for the agency type's own sprite.
        /// </summary>
        public string Id { get; private set; }
        public bool IsOn => this.toggle.isOn;

        public void Set(string id, Sprite sprite, Action<string> onIconSelected)
        {
            this.Id = id;
            this.icon.sprite = sprite;
            // Pooled instances are reused, so old listeners are removed to stop earlier callbacks
            // firing alongside the new one.
            this.toggle.onValueChanged.RemoveAllListeners();
            this.toggle.onValueChanged.AddListener(isOn =>
            {
                // Only the switch to on reports the id; turning off reports nothing.
                if (isOn)
                    onIconSelected(id);
            });
        }
        public void Select()
        {
            this.toggle.Select();
            // Setting isOn runs the listener only if the value actually changes.
            this.toggle.isOn = true;
        }
    }
}
