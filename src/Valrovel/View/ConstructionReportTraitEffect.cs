namespace Valrovel.View
{
    using Valrovel.Model.ConstructionTraits;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Represents a single effect of a construction report.
    /// for example - 5% FUEL REQUIREMENTS.
    /// </summary>
    public class ConstructionReportTraitEffect : MonoBehaviour
    {
        /// <summary>
        /// Controls the animated state of the construction trait effects panel.
        /// </summary>
        [Header("State")]
        [SerializeField]
        private Animator animator;

        /// <summary>
        /// Represents the positive or negative status of the effect.
        /// </summary>
        [SerializeField]
        private Image icon;

        /// <summary>
        /// Text describing the construction effect.
        /// </summary>
        [SerializeField]
        private AutoLocalise description;

        /// <summary>
        /// Background FX for the effect.
        /// </summary>
        [Header("Background")]
        [SerializeField]
        private Image background;

        /// <summary>
        /// Additional background effects for the effect.
        /// </summary>
        [SerializeField]
        private Image backgroundAdd;

        /// <summary>
        /// Positive colours for the element.
        /// </summary>
        [Header("Colors")]
        [SerializeField]
        private Color positiveColor;

        /// <summary>
        /// Neutral colours for the element.
        /// </summary>
        [SerializeField]
        private Color neutralColor;

        /// <summary>
        /// Negative colors for the element.
        /// </summary>
        [SerializeField]
        private Color negativeColor;

        /// <summary>
        /// Sets the animator controller of the construction report effect.
        /// </summary>
        /// <param name="controller">The new animator to use.</param>
        public void SetAnimator(RuntimeAnimatorController controller)
        {
            // Replaces the animator controller at runtime, so effects can share one prefab with
            // different animations.
            this.animator.runtimeAnimatorController = controller;
        }

        /// <summary>
        /// Updates the state of the effect based on incoming effect data.
        /// </summary>
        /// <param name="trait"> The new trait to use.</param>
        /// <param name="effect"> The new effect to use.</param>
        /// <param name="type"> The type of construction labelling, for example payload, rocket, groundstation.</param>
        public void Refresh(ConstructionTrait trait, ConstructionTraitEffect effect, string type = "")
        {
            // A null effect marks the unrevealed placeholder: only the type label is updated, and
            // colours, icon and tag are left as they were.
            if (effect != null)
            {
                ApplyTraitColors(effect);

                // With no sprite for the polarity, the icon is hidden rather than left showing an
                // old sprite.
                if(ViewData.TryGetPolaritySprite(effect.Polarity, out Sprite sprite))
                {
                    this.icon.gameObject.SetActive(true);
                    this.icon.sprite = sprite;
                }
                else
                {
                    this.icon.gameObject.SetActive(false);
                }

                description.tag = effect.LocalisationTag;
                description.variables.Set("type", type);
                description.variables.Set("value", effect.GetValueString());
                // trait is dereferenced here, so a non-null effect needs a non-null trait.
                // otherAgency is passed as an agency type, or None when the trait is not joint.
                description.variables.Set("otherAgency", trait.JointAgency != null ? trait.JointAgency.type : Agency.Type.None);
                description.variables.Set("crew", trait.CrewMember != null ? trait.CrewMember.Name : string.Empty);
            }
            else
            {
                description.variables.Set("type", type);
            }
        }

        /// <summary>
        /// Applies the polarity based colors to the element background and icon.
        /// </summary>
        /// <param name="effect"> The construction trait effect to use to set the colours.</param>
        private void ApplyTraitColors(ConstructionTraitEffect effect)
        {
            // An unlisted polarity leaves the previous colours in place.
            switch (effect.Polarity)
            {
                case ConstructionTraitEffect.EPolarity.Neutral:
                    ApplyTraitColors(neutralColor);
                    break;
                case ConstructionTraitEffect.EPolarity.Positive:
                    ApplyTraitColors(positiveColor);
                    break;
                case ConstructionTraitEffect.EPolarity.Negative:
                    ApplyTraitColors(negativeColor);
                    break;
            }
        }

        /// <summary>
        /// Applies specific colour tint to the elements.
        /// </summary>
        /// <param name="color"> The new colour to set to graphical elements determined my polarities.</param>
        private void ApplyTraitColors(Color color)
        {
            // The background and its additive layer always get the same tint.
            background.color = backgroundAdd.color = color;
        }
    }
}
