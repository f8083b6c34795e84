/*
 * Fills one effect card for either a construction trait or a vehicle upgrade. A null or invalid
 * effect hides the card and returns false. A valid one shows the card, sets its localised
 * description, an optional polarity icon, and a tint that matches the effect's polarity. SetEmpty
 * instead shows a placeholder message for either kind. Every colour change goes through one
 * overload that paints the three background images alike, and the validity checks are virtual so
 * that subclasses can change which effects are shown.
 */
using static Valrovel.Data;
using Valrovel.Model;
using Valrovel.Model.ConstructionTraits;
using UnityEngine;
using UnityEngine.UI;
using static Valrovel.Model.ConstructionTraits.ConstructionTraitEffect;

namespace Valrovel.View
{
    public class UpgradeConstructionEffectElement : MonoBehaviour
    {
        public enum EType
        {
            ConstructionTrait,
            VehicleUpgrade
        }

        [SerializeField]
        private Image icon;
        [SerializeField]
        private AutoLocalise descriptionText;

        [Header("Color Components")]
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image backgroundAdd;
        [SerializeField]
        private Image backgroundIcon;

        [Header("Colors")]
        [SerializeField]
        private Color positiveColor;
        [SerializeField]
        private Color neutralColor;
        [SerializeField]
        private Color negativecolor;
        [SerializeField]
        private Color unavailableColor;

        [Header("Unavailable")]
        [SerializeField]
        private Sprite unavailableSprite;

        /// <summary>
        /// Returns whether the card is shown. The trait is required as well as the effect, because
        /// the description reads its joint agency and crew member.
        /// </summary>
        public bool Setup(Client client, Mission mission, ConstructionTrait trait, ConstructionTraitEffect effect)
        {
            if (trait == null || effect == null ||
                !IsValidConstructionTraitEffect(client, mission, effect))
            {
                gameObject.SetActive(false);
                return false;
            }

            gameObject.SetActive(true);

            descriptionText.tag = effect.LocalisationTag;
            // Variables are passed as name and value pairs. otherAgency falls back to
            // Agency.Type.None when the trait has no joint agency, and crew falls back to an empty
            // string when it has no crew member.
            descriptionText.variables.Set(
                "agency", mission.agency.NameLocalised,
                "value", effect.GetValueString(),
                "otherAgency", trait.JointAgency?.type ?? Agency.Type.None,
                "crew", trait.CrewMember != null ? trait.CrewMember.Name : string.Empty);

            // The icon is optional. When no sprite exists for this polarity, the icon object is
            // hidden instead of keeping a sprite from an earlier setup.
            if (icon)
            {
                if (ViewData.TryGetPolaritySprite(effect.Polarity, out Sprite iconSprite))
                {
                    icon.gameObject.SetActive(true);
                    icon.sprite = iconSprite;
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }

            ApplyTraitColors(effect);
            return true;
        }

        public bool Setup(Client client, Mission mission, VehicleUpgrade.Effect effect)
        {
            if (effect == null || !IsValidVehicleUpgradeEffect(client, mission, effect))
            {
                gameObject.SetActive(false);
                return false;
            }

            // A valid effect shows the card.
            gameObject.SetActive(true);

            // Upgrade cards use the effect's localised name as the tag and set no variables.
            descriptionText.tag = effect.NameLocalised;
            if (icon)
            {
                if (ViewData.TryGetPolaritySprite(effect.polarity, out Sprite iconSprite))
                {
                    icon.gameObject.SetActive(true);
                    icon.sprite = iconSprite;
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }

            ApplyTraitColors(effect);
            return true;
        }

        /// <summary>
        /// Shows the placeholder text for the given kind and the unavailable sprite, and leaves the
        /// card's active state unchanged. The tint that ends up on the backgrounds is
        /// unavailableColor.
        /// </summary>
        public void SetEmpty(EType type)
        {
            ApplyTraitColors(neutralColor);
            switch (type)
            {
                case EType.ConstructionTrait:
                    descriptionText.tag = "Calendar_ConstructionTrait_Unavailable";
                    break;

                case EType.VehicleUpgrade:
                    descriptionText.tag = "Calendar_VehicleUpgrade_Unavailable";
                    break;
            }

            if (icon)
            {
                icon.sprite = unavailableSprite;
            }

            ApplyTraitColors(unavailableColor);
        }

        /// <summary>
        /// Maps each polarity to its colour. A polarity outside these three cases leaves the
        /// previous tint in place.
        /// </summary>
        private void ApplyTraitColors(ConstructionTraitEffect effect)
        {
            switch (effect.Polarity)
            {
                case EPolarity.Neutral:
                    ApplyTraitColors(neutralColor);
                    break;
                case EPolarity.Positive:
                    ApplyTraitColors(positiveColor);
                    break;
                case EPolarity.Negative:
                    ApplyTraitColors(negativecolor);
                    break;
            }
        }

        private void ApplyTraitColors(VehicleUpgrade.Effect effect)
        {
            switch (effect.polarity)
            {
                case VehicleUpgrade.Effect.EPolarity.Neutral:
                    ApplyTraitColors(neutralColor);
                    break;
                case VehicleUpgrade.Effect.EPolarity.Positive:
                    ApplyTraitColors(positiveColor);
                    break;
                case VehicleUpgrade.Effect.EPolarity.Negative:
                    ApplyTraitColors(negativecolor);
                    break;
            }
        }

        /// <summary>
        /// All three background images get the same colour.
        /// </summary>
        private void ApplyTraitColors(Color color)
        {
            background.color = color;
            backgroundAdd.color = color;
            backgroundIcon.color = color;
        }

        /// <summary>
        /// Checks the effect against the mission's agency, the client's simulation, and the
        /// mission, payload and vehicle; subclasses may override this.
        /// </summary>
        protected virtual bool IsValidConstructionTraitEffect(Client client, Mission mission, ConstructionTraitEffect effect)
        {
            return effect.Validate(mission.agency, client.simulation, mission, mission.Payload, mission.vehicle);
        }

        /// <summary>
        /// The base version accepts every upgrade effect, so only a null effect hides an upgrade
        /// card.
        /// </summary>
        protected virtual bool IsValidVehicleUpgradeEffect(Client client, Mission mission, VehicleUpgrade.Effect effect)
        {
            return true;
        }
    }
}
