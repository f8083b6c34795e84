/*
 * Shows the committed custom name, flag and badge on the overview's appearance entry, falling back
 * to the agency type's defaults; it reads CustomAgencyData rather than the appearance screen's
 * pending edits.
 */
using System;
namespace Valrovel.View
{
    public class CustomiseAgencyAppearanceButton : CustomiseAgencyButton
    {
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image flagIcon;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image badgeIcon;
        [UnityEngine.SerializeField]
        private TextSetter nameText;

        public override CustomiseAgency.EState State => CustomiseAgency.EState.Appearance;

        public override void Refresh()
        {
            base.Refresh();

            if (this.TryGetSprite(out UnityEngine.Sprite flagSprite, true))
                flagIcon.sprite = flagSprite;

            if (this.TryGetSprite(out UnityEngine.Sprite badgeSprite))
                badgeIcon.sprite = badgeSprite;

            // An empty or null custom name falls back to the localised default agency name.
            if (!string.IsNullOrEmpty(this.CustomiseAgency.CustomAgencyData.customAgencyName))
            {
                nameText.text = this.CustomiseAgency.CustomAgencyData.customAgencyName;
            }
            else
            {
                nameText.text = CustomiseAgencyAppearance.GetDefaultAgencyName(this.CustomiseAgency.AgencyType);
            }
        }
        /// <summary>
        /// Mirrors the appearance screen's lookup but reads the saved sprite name. The result is
        /// true when Unity's object test finds a sprite.
        /// </summary>
        private bool TryGetSprite(out UnityEngine.Sprite sprite, bool getFlag = false)
        {
            if (!string.IsNullOrEmpty(this.CustomiseAgency.CustomAgencyData.customSpriteName))
            {
                ViewData.TryGetCustomAgencySprite(this.CustomiseAgency.CustomAgencyData.customSpriteName, out sprite, getFlag);
            }
            else
            {
                ViewData.TryGetAgencyTypeSprite(this.CustomiseAgency.AgencyType, false, out sprite, getFlag);

                if (this.CustomiseAgency.AgencyType == Agency.Type.Russia)
                    sprite = ViewData.GetSovietUnionAndRussiaSprite(getFlag);
            }

            return sprite;
        }
    }
}
