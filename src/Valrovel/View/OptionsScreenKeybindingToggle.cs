/*
 * Draws one of the two key slots of a keybinding row and turns clicks into rebind, cancel and
 * remove requests on the owning OptionsScreenKeybinding. Initialise binds the slot to a keybinding
 * and a key index, and Refresh redraws the slot from the key stored at that index.
 */
using InControl;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class OptionsScreenKeybindingToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Text shown when the slot has no key bound.
        /// </summary>
        private const string NoBinding = "-";

        [Header("Toggle")][SerializeField]
        private Toggle toggle;
        [SerializeField]
        private TextSetter keybindingText;
        [Header("Button")]
        [SerializeField]
        private CanvasGroup removeCanvasGroup;
        [SerializeField]
        private Button buttonRemoveBinding;
        [SerializeField]
        private GameObject interactableIcon;
        [SerializeField]
        private GameObject nonInteractableIcon;
        private OptionsScreenKeybinding keybinding;
        private int keyIndex; // The index of the key in the OptionsScreenKeybinding being utilised for this toggle

        public bool IsOn { get => toggle.isOn; set => toggle.isOn = value; }

        public void Initialise(OptionsScreenKeybinding keybinding, ToggleGroup toggleGroup, int keyIndex)
        {
            this.keybinding = keybinding;
            this.keyIndex = keyIndex;
            toggle.group = toggleGroup;

            // Turning the toggle on starts listening for a new key and disables the remove button
            // meanwhile; turning it off, including through the toggle group, cancels the rebind
            // and re-enables removal.
            toggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn)
                {
                    removeCanvasGroup.blocksRaycasts = false;
                    buttonRemoveBinding.interactable = false;
                    keybinding.RebindKey(keyIndex);
                }
                else
                {
                    removeCanvasGroup.blocksRaycasts = true;
                    buttonRemoveBinding.interactable = true;
                    keybinding.CancelRebind();
                }
            });
            // The remove button starts hidden and only appears while the pointer hovers over a
            // slot that has a key.
            buttonRemoveBinding.gameObject.SetActive(false);
            buttonRemoveBinding.onClick.AddListener(() => keybinding.RemoveKeybinding(keyIndex));
        }

        public void Refresh()
        {
            bool isInteractable;
            Key key = keybinding.GetKey(keyIndex);
            if (key == Key.None)
            {
                keybindingText.text = NoBinding;
            }
            else
            {
                // Get the value set in the dicitionary
                string nameTag = $"KBAM_{UIActionSet.CachedToString(key)}";
                string tmpKey = ScriptableObjectSingleton<InputNameToGlyphMapping>.instance.GetTMPGlyph(nameTag);

                keybindingText.text = $"<sprite name=\"{tmpKey}\">";
            }

            // Keys listed as non-rebindable lock the slot: the toggle, the remove button and the
            // raycast blocking all follow this flag, and the locked icon replaces the interactable
            // one.
            isInteractable = Array.IndexOf(RebindableActionSets.NonRebindableKeys, key) < 0;

            removeCanvasGroup.blocksRaycasts = toggle.interactable = isInteractable;
            buttonRemoveBinding.interactable = toggle.interactable = isInteractable;

            interactableIcon.SetActive(isInteractable);
            nonInteractableIcon.SetActive(!isInteractable);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Don't enable remove binding button if there is none to remove
            if (keybinding.GetKey(keyIndex) == Key.None)
            {
                return;
            }

            buttonRemoveBinding.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Hides the remove button on exit, whatever the slot holds.
            buttonRemoveBinding.gameObject.SetActive(false);
        }
    }
}
