/*
 * Shows one vehicle part's experience level and reliability and animates the gain from an upcoming
 * launch. Populate reads the current level and reliability from the simulation and works out the
 * next level from the XP granted by the vehicle's or payload's construction traits. It stores
 * current, next and difference values both as whole percentages and as 0-1 slider fractions.
 * AnimateLevelUp builds a DOTween sequence from those stored values, so it must follow Populate
 * for the same part.
 */
using Valrovel.Model.ConstructionTraits;
using Valrovel.View.Launch;
using Coffee.UIExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class PartExperienceTemplate : MonoBehaviour, IExpandTweenable
    {
        [Header("Global")]
        [SerializeField]
        private CanvasGroup cg;

        [Header("Part Info")]
        [SerializeField]
        private Image partIcon;
        [SerializeField]
        private AutoLocalise textPartCategory;
        [SerializeField]
        private AutoLocalise textPartName;

        [Header("Levels")]
        [SerializeField]
        private AutoLocalise textLevel;

        [Header("Reliability")]
        [SerializeField]
        private AutoLocalise textReliability;
        [SerializeField]
        private UISlider reliabilitySlider;

        [Header("Animated RectTransforms")]
        [SerializeField]
        private RectTransform levelRectT;
        [SerializeField]
        private RectTransform levelIconRectT;
        [SerializeField]
        private RectTransform reliabilityRectT;

        [Header("Text Colours")]
        [SerializeField]
        private Color defaultColor;
        [SerializeField]
        private Color positiveColor;
        [SerializeField]
        private Color increaseColor;

        private string id;

        private int currentLevel;
        private int nextLevel;
        private int maxLevel;

        /// <summary>
        /// Reliability values are percentages; the norm fields below hold the same values divided
        /// by 100 for the slider.
        /// </summary>
        private int reliability;
        private int reliabilityIncrease;
        /// <summary>
        /// Tweened from 0 to reliabilityIncrease during the animation and written into the
        /// reliability text on each update.
        /// </summary>
        private int reliabilityIncreaseAnimated;

        private float normReliability;
        private float normNextReliability;
        private float normReliabilityIncrease;

        public CanvasGroup CanvasGroup => cg;
        public string Id => id;

        private int AnimatedReliabilityIncrease
        {
            get => reliabilityIncreaseAnimated;
            set => reliabilityIncreaseAnimated = value;
        }

        public void Populate(Agency agency, Simulation sim, Data.VehiclePart part, Vehicle vehicle, Data.Payload payload)
        {
            if (part == null)
            {
                id = string.Empty;
                gameObject.SetActive(false);

                return;
            }

            id = part.id;

            if (part.id.IndexOf("rocket", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Kept hidden until the asynchronous sprite callback supplies an image, so no
                // earlier sprite shows in the meantime; it stays hidden if none is found.
                partIcon.enabled = false;

                MonoBehaviourSingleton<Bundles>.instance.GetBlueprintSprite(id, sprite =>
                {
                    partIcon.sprite = sprite;
                    partIcon.enabled = sprite != null;
                });
            }
            else
            {
                partIcon.enabled = false;
                MonoBehaviourSingleton<Bundles>.instance.GetPartSprite(id, sprite =>
                {
                    partIcon.sprite = sprite;
                    partIcon.enabled = sprite != null;
                });
            }

            textPartCategory.tag = part.PartTypeLocalisation();
            textPartName.tag = part.PartNameLocalisation();

            currentLevel = sim.GetAgencyPartLevel(agency, part);
            // The level is capped at 5. Example: current level 4 plus an XP amount of 2 gives 6,
            // which clamps to 5.
            nextLevel = Mathf.Clamp(currentLevel + GetPartLevelUpAmount(part, vehicle, payload), 0, 5);
            maxLevel = 5;
            SetPartLevelLocalisation(textLevel, currentLevel);
            textLevel.variables.Set("level", currentLevel.ToString(), "maxLevel", maxLevel.ToString());
            textLevel.color = defaultColor;

            reliability = sim.GetAgencyPartLevelReliability(agency, part, payload);
            // The current value uses the payload overload and the next uses the level overload.
            // Example: 80 and 86 give an increase of 6, a slider value of 0.8 and a normalised
            // increase of 0.06.
            int nextReliability = sim.GetAgencyPartLevelReliability(agency, part, nextLevel);
            reliabilityIncrease = nextReliability - reliability;
            normReliability = (float)reliability / 100f;
            normNextReliability = (float)nextReliability / 100f;
            normReliabilityIncrease = (float)(nextReliability - reliability) / 100f;
            reliabilitySlider.value = normReliability;
            reliabilitySlider.valueIncrease = 0;
            textReliability.tag = "Launch_Screen_PartReliability";
            textReliability.variables.Set("reliability", reliability.ToString());

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Defaults to 1. The vehicle's trait is checked before the payload's, and each effect
        /// found overwrites the amount, so a part-type effect beats the general one within a trait
        /// and the payload trait beats the vehicle's. Example: vehicle VehicleXP 2 and payload
        /// VehicleBoosterXP 3 on a booster give 3.
        /// </summary>
        private int GetPartLevelUpAmount(Data.VehiclePart part, Vehicle vehicle, Data.Payload payload)
        {
            int xpAmount = 1;
            ConstructionTrait[] constructionTraits = new ConstructionTrait[] { vehicle?.ConstructionTrait, payload?.ConstructionTrait };

            foreach (var constructionTrait in constructionTraits)
            {
                if (constructionTrait != null)
                {
                    if (constructionTrait.HasEffect(ConstructionTraitEffect.EType.VehicleXP, out var rateEffect))
                    {
                        xpAmount = rateEffect.Value;
                    }

                    switch (part.type)
                    {
                        case Data.VehiclePart.Type.Booster:
                            if (constructionTrait.HasEffect(ConstructionTraitEffect.EType.VehicleBoosterXP, out rateEffect))
                            {
                                xpAmount = rateEffect.Value;
                            }
                            break;
                        case Data.VehiclePart.Type.Upper:
                            if (constructionTrait.HasEffect(ConstructionTraitEffect.EType.VehicleUpperXP, out rateEffect))
                            {
                                xpAmount = rateEffect.Value;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return xpAmount;
        }

        public Tween AnimateLevelUp()
        {
            // With no level change the icon is hidden and an empty sequence is returned, so
            // callers can still treat the result as a tween.
            if (currentLevel == nextLevel)
            {
                levelIconRectT.gameObject.SetActive(false);
                return DOTween.Sequence();
            }

            // reset scales
            levelRectT.localScale = Vector3.one;
            reliabilityRectT.localScale = Vector3.one;

            // reset level icon position
            levelIconRectT.parent.gameObject.SetActive(false);
            // The icon's parent stays hidden until the 0s callback, and the anchors sit one height
            // below the slot so the 0.5s tweens slide the icon up into place.
            levelIconRectT.anchorMin = new Vector2(0f, -1f);
            levelIconRectT.anchorMax = new Vector2(1f, 0f);

            // reliability reset
            AnimatedReliabilityIncrease = 0;
            reliabilitySlider.DOIncrease(0, 0);

            // animation sequence
            Sequence seq = DOTween.Sequence();

            // Refreshes the reliability text on every tick with the current animated increase.
            seq.onUpdate += () =>
            {
                textReliability.variables.Set("reliability", reliability.ToString(), "increase", reliabilityIncreaseAnimated.ToString());
            };

            // level animation
            seq.Insert(0.0f, levelRectT.DOScale(1.25f, 0.5f));
            seq.InsertCallback(0.0f, () =>
            {
                textLevel.color = positiveColor;
                textLevel.variables.Set("level", nextLevel.ToString());
                levelIconRectT.parent.gameObject.SetActive(true);
            });

            // level icon animation
            seq.Insert(0.5f, levelIconRectT.DOAnchorMin(new Vector2(0f, 0f), 0.5f));
            seq.Insert(0.5f, levelIconRectT.DOAnchorMax(new Vector2(1f, 1f), 0.5f));

            // reliability animation
            seq.Insert(1.0f, reliabilityRectT.DOScale(1.25f, 0.5f));
            seq.InsertCallback(1.0f, () =>
            {
                textReliability.tag = "Launch_Screen_PartReliability_Increase";
            });

            // Join lines up with the last Insert at 1.0s, so the 0.5s slider fill and the 1.0s
            // integer counter start together with the reliability scale-up.
            seq.Join(reliabilitySlider.DOIncrease(normReliabilityIncrease, 0.5f));

            seq.Join(DOTween.To(() => AnimatedReliabilityIncrease, (x) => AnimatedReliabilityIncrease = x, reliabilityIncrease, 1.0f));

            // Append places the scale-back after everything else has ended, at 2.0s once the
            // counter finishes, giving a 2.5s sequence.
            seq.Append(levelRectT.DOScale(1f, 0.5f));
            seq.Join(reliabilityRectT.DOScale(1f, 0.5f));

            return seq;
        }

        /// <summary>
        /// Sets the tag whose level and maxLevel variables Populate fills right after.
        /// </summary>
        private void SetPartLevelLocalisation(AutoLocalise autoLocalise, int value)
        {
            autoLocalise.tag = "Launch_Screen_PartLevel_MaxLevel";
        }

    }
}
