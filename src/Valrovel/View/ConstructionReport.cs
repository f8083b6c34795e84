namespace Valrovel.View
{
    using Valrovel.Model.ConstructionTraits;
    using Coffee.UIExtensions;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// View of the state of the construction report, including
    /// number of revealed effect, associated text and reliability data.
    /// </summary>
    public class ConstructionReport : MonoBehaviour
    {
        /// <summary>
        /// Localisation component.
        /// </summary>
        [Header("Effects")]
        [SerializeField]
        private AutoLocalise descriptionText;

        /// <summary>
        /// Effect which indicates that an effect exists but has yet to be revealed.
        /// </summary>
        [SerializeField]
        private ConstructionReportTraitEffect unrevealedEffect;

        /// <summary>
        /// The first revealed effect.
        /// </summary>
        [SerializeField]
        private ConstructionReportTraitEffect revealedEffect1;

        /// <summary>
        /// The second revealed effect.
        /// </summary>
        [SerializeField]
        private ConstructionReportTraitEffect revealedEffect2;

        /// <summary>
        /// The bar showing vehicle reliability.
        /// </summary>
        [Header("Reliabilty")]
        [SerializeField]
        private UISlider reliabilitySliderNew;

        /// <summary>
        /// The localisation component of the reliablilty heading.
        /// </summary>
        [SerializeField]
        private AutoLocalise reliabilityHeader;

        /// <summary>
        /// Localisation and data component of the reliablity number.
        /// </summary>
        [SerializeField]
        private AutoLocalise reliablityText;

        /// <summary>
        /// Updates the representation of construction traits
        /// Sets associated localisation fields and colours.
        /// </summary>
        /// <param name="constructionTrait"> The new construction trait to represent.</param>
        /// <param name="type"> The type of construction localisation, e.g. rocket, payload, ground station.</param>
        public void SetContructionTrait(ConstructionTrait constructionTrait, string type = "")
        {
            // Non-revealed construction traits have one state, and
            // are represented as an unknown effect and icon.
            if(constructionTrait == null)
            {
                descriptionText.tag = "MissionControl_ConstructionReport_Description_Unrevealed";
                unrevealedEffect.gameObject.SetActive(true);
                unrevealedEffect.Refresh(null, null, type);
                revealedEffect1.gameObject.SetActive(false);
                revealedEffect2.gameObject.SetActive(false);
            }
            // Revealed construction traits can have one or two possible effects.
            else
            {
                // otherAgency is set only for joint traits, so a value from an earlier trait may
                // stay on a reused report.
                descriptionText.tag = constructionTrait.LocalisationTag;

                if (constructionTrait.JointAgency != null)
                {
                    descriptionText.variables.Set("otherAgency", constructionTrait.JointAgency.NameLocalised);
                }

                // Crew is always set; an empty string stands in when no crew member is linked.
                descriptionText.variables.Set("crew", constructionTrait.CrewMember != null ? constructionTrait.CrewMember.Name : string.Empty);

                this.unrevealedEffect.gameObject.SetActive(false);

                // At most two effects are shown; any beyond the second are not displayed.
                int effectCount = constructionTrait.Effects.Count;
                if (effectCount == 0)
                {
                    this.revealedEffect1.gameObject.SetActive(false);
                    this.revealedEffect2.gameObject.SetActive(false);
                }
                else if (effectCount == 1)
                {
                    this.revealedEffect1.gameObject.SetActive(true);
                    this.revealedEffect1.Refresh(constructionTrait, constructionTrait.Effects[0], type);
                    this.revealedEffect2.gameObject.SetActive(false);
                }
                else
                {
                    this.revealedEffect1.gameObject.SetActive(true);
                    this.revealedEffect1.Refresh(constructionTrait, constructionTrait.Effects[0], type);
                    this.revealedEffect2.gameObject.SetActive(true);
                    this.revealedEffect2.Refresh(constructionTrait, constructionTrait.Effects[1], type);
                }
            }

            // Type is set after either branch, so unrevealed and revealed descriptions both get
            // it.
            descriptionText.variables.Set("type", type);
        }

        /// <summary>
        /// Updates the display with new reliability data, and sets the colour of
        /// the main progress bar.
        /// </summary>
        /// <param name="reliability"> The new reliability to use.</param>
        public void SetReliability(int reliability)
        {
            // Values are reset before the colour and value are applied. Reliability is a
            // percentage, so 75 becomes a slider value of 0.75 and shows the text 75.
            reliabilitySliderNew.ResetValues();
            reliabilitySliderNew.ProgressColor = ViewData.GetRatingThresholdColour(reliability);
            reliabilitySliderNew.value = reliability / 100f;
            reliablityText.variables.Set("value", reliability);
        }

        /// <summary>
        /// Changes the reliability bar's localisation tag.
        /// </summary>
        /// <param name="localisationTag">The new localisation tag to use.</param>
        public void SetReliabilityTag(string localisationTag)
        {
            this.reliabilityHeader.tag = localisationTag;
        }

        /// <summary>
        /// Animates in the construction report, its element appearance,
        /// and it's reliability representation.
        /// </summary>
        public virtual void AnimateIn()
        {
        }
    }
}
