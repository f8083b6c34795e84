/*
 * Edits the custom agency's name and emblem on the appearance sub screen. Refresh copies the
 * committed name and sprite into the TEMP properties, and the text field and icon toggles change
 * only those properties. OnContinue writes them back into CustomAgencyData, while OnBack alone
 * leaves that data unchanged. Icon toggles are pooled: the first one, with a null id, stands for
 * the agency's own sprite, and one toggle follows for each custom sprite.
 */
using static Valrovel.Data;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class CustomiseAgencyAppearance : CustomiseAgencySubScreen
    {
        [Header("Name")]
        [SerializeField]
        private TMP_InputField textInput;
        [SerializeField]
        private UIOnClicks textOnClicks;

        [Header("Icons")]
        [SerializeField]
        private Toggle iconsToggle;
        [SerializeField]
        private Image flagIcon;
        [SerializeField]
        private Image badgeIcon;

        [Header("Toggles")]
        [SerializeField]
        private GameObject togglesContainer;
        [SerializeField]
        private CustomiseAgencyAppearanceSpriteToggle toggleTemplate;
        [SerializeField]
        private UnityEngine.UI.Button togglesCloseButton;

        /// <summary>
        /// Null means the default localised name is in use.
        /// </summary>
        public string AgencyNameTEMP { get; private set; }
        /// <summary>
        /// Null or empty means the agency type's own sprite is used instead of a custom one.
        /// </summary>
        public string AgencySpriteNameTEMP { get; private set; }
        private SimplePooler<CustomiseAgencyAppearanceSpriteToggle> togglePooler;

        public override void Initialise(CustomiseAgency customiseAgency)
        {
            base.Initialise(customiseAgency);

            this.iconsToggle.onValueChanged.AddListener(isOn =>
            {
                this.togglesContainer.SetActive(isOn);
                if (isOn)
                {
                    // A null sprite name matches the default toggle, whose Id is null, so opening
                    // the picker highlights the current choice in either case.
                    CustomiseAgencyAppearanceSpriteToggle toggle = this.togglePooler.FirstOrDefault(x => x.Id == this.AgencySpriteNameTEMP);
                    if (toggle)
                        toggle.Select();
                }
            });
            this.togglesCloseButton.onClick.AddListener(() =>
            {
                // Turning the toggle off runs the listener above, which hides the picker.
                this.iconsToggle.isOn = false;
            });
            this.togglePooler = new SimplePooler<CustomiseAgencyAppearanceSpriteToggle>(this.toggleTemplate, this.toggleTemplate.transform.parent);
            this.togglesContainer.SetActive(false);

            textInput.onValueChanged.AddListener(this.OnTextInput);
        }
        public override void Refresh()
        {
            base.Refresh();

            this.AgencyNameTEMP = this.CustomiseAgency.CustomAgencyData.customAgencyName;
            this.AgencySpriteNameTEMP = this.CustomiseAgency.CustomAgencyData.customSpriteName;

            // When no custom name is saved, the localised default is pushed into the field and the
            // TEMP name stays null.
            this.OnTextInput(this.AgencyNameTEMP ?? GetDefaultAgencyName(this.CustomiseAgency.AgencyType));

            this.RefreshIcons();
            this.RefreshToggles();
        }
        private void RefreshIcons()
        {
            if (this.TryGetSprite(out Sprite flagSprite, true))
                this.flagIcon.sprite = flagSprite;

            if (this.TryGetSprite(out Sprite badgeSprite))
                this.badgeIcon.sprite = badgeSprite;
        }
        private void RefreshToggles()
        {
            this.togglePooler.FreeAll();

            // The default-sprite toggle is added only when the agency type has a sprite; in that
            // case it is the first toggle in the pool.
            if (ViewData.TryGetAgencyTypeSprite(this.CustomiseAgency.AgencyType, false, out Sprite agencyTypeSprite, true))
            {
                if (this.CustomiseAgency.AgencyType == Agency.Type.Russia)
                    agencyTypeSprite = ViewData.GetSovietUnionAndRussiaSprite(false);

                // A null id marks this toggle as "no custom sprite".
                this.togglePooler.Get().Set(null, agencyTypeSprite, this.OnToggleSelected);
            }

            foreach (ViewData.CustomAgencySprite customSprite in ScriptableObjectSingleton<ViewData>.instance.customAgencySprites)
            {
                this.togglePooler.Get().Set(customSprite.id, customSprite.flag, this.OnToggleSelected);
            }

            // Restores the saved custom sprite if there is one; otherwise the first toggle,
            // normally the default, is selected.
            if (!string.IsNullOrEmpty(this.CustomiseAgency.CustomAgencyData.customSpriteName))
            {
                this.togglePooler.FirstOrDefault(x => x.Id == this.CustomiseAgency.CustomAgencyData.customSpriteName).Select();
            }
            else
            {
                this.togglePooler.First().Select();
            }
        }
        private void OnToggleSelected(string id)
        {
            // A null id clears the custom sprite, so RefreshIcons falls back to the agency type's
            // own art.
            this.AgencySpriteNameTEMP = id;
            this.RefreshIcons();
        }
        /// <summary>
        /// Looks up the TEMP choice, so the preview follows unsaved picks. The bool result comes
        /// from Unity's object truth test on the sprite, not from the lookup's return value.
        /// </summary>
        private bool TryGetSprite(out Sprite sprite, bool getFlag = false)
        {
            if (!string.IsNullOrEmpty(this.AgencySpriteNameTEMP))
            {
                ViewData.TryGetCustomAgencySprite(this.AgencySpriteNameTEMP, out sprite, getFlag);
            }
            else
            {
                ViewData.TryGetAgencyTypeSprite(this.CustomiseAgency.AgencyType, false, out sprite, getFlag);

                // Russia is always shown with the combined Soviet Union and Russia art.
                if (this.CustomiseAgency.AgencyType == Agency.Type.Russia)
                    sprite = ViewData.GetSovietUnionAndRussiaSprite(getFlag);
            }

            return sprite;
        }

        private void OnTextInput(string text)
        {
            string defaultTitle = GetDefaultAgencyName(this.CustomiseAgency.AgencyType);
            // Blank text or text equal to the default stores null, so only a real change counts as
            // a custom name. For example, clearing the field and then typing the default name back
            // both leave AgencyNameTEMP as null.
            if (string.IsNullOrWhiteSpace(text) || text == defaultTitle)
            {
                this.textInput.text = text;
                this.AgencyNameTEMP = null;
                return;
            }

            this.AgencyNameTEMP = this.textInput.text = text;
        }

        public static string GetDefaultAgencyName(Agency.Type agencyType)
        {
            if (agencyType == Agency.Type.Russia)
                return ScriptableObjectSingleton<Localisation>.instance.Localise($"Agency_Default_Name_Soviet_Union");

            return ScriptableObjectSingleton<Localisation>.instance.Localise($"Agency_Default_Name_{agencyType}");
        }

        public override void OnBack()
        {
            this.iconsToggle.isOn = false;
            this.CustomiseAgency.SetState(CustomiseAgency.EState.Overview);
        }
        public override void OnContinue()
        {
            // This is the only point where the TEMP choices reach CustomAgencyData.
            this.CustomiseAgency.CustomAgencyData.customAgencyName = this.AgencyNameTEMP;
            this.CustomiseAgency.CustomAgencyData.customSpriteName = this.AgencySpriteNameTEMP;
            // The globe refocuses only when a custom sprite was chosen.
            if (this.CustomiseAgency.CustomAgencyData.customSpriteName != null)
                this.CustomiseAgency.Screen.Scene.SetEarthFocus(this.CustomiseAgency.AgencyType, true, false);
            // Reuses OnBack to close the icon picker and return to the overview.
            this.OnBack();
        }

        public override string GetContinueTag()
        {
            return "General_Confirm";
        }
    }
}
