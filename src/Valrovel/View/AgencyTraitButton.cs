/*
 * A UI entry that shows either a chosen agency trait or an empty numbered trait slot. In trait
 * mode it shows a polarity icon, a name and a coloured cost, and it can be clicked. In slot mode
 * it shows only the slot label and is not interactable. SetTrait and SetSlot store the callbacks
 * and text, then call SetState, which toggles the child objects and swaps the animator controller.
 * Pointer events are passed on to the Button and, in trait mode, to the hover callback.
 */
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class AgencyTraitButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Trait shows a selected trait; Slot shows an empty placeholder.
        /// </summary>
        public enum EState
        {
            Trait,
            Slot

        }
	
        [SerializeField] Button button;

        [Header("Animator")]
        [SerializeField] Animator animator;
        [SerializeField] RuntimeAnimatorController animatorTraitButton;
        [SerializeField] RuntimeAnimatorController animatorTraitButtonDisabled;
        [SerializeField] RuntimeAnimatorController animatorTraitSlot;

        [Header("Icons")] 
        [SerializeField] Sprite iconPositiveTrait;
        [SerializeField] Sprite iconNegativeTrait;

        [Header("Colours")] 
        [SerializeField] Color positiveColor;
        [SerializeField] Color negativeColor;

        [Space]
        [SerializeField] Image iconPolarity;
        [SerializeField] AutoLocalise textTraitSlot;
        [SerializeField] AutoLocalise textTraitName;
        [SerializeField] TextSetter textTraitCost;

        public AgencyTrait Trait { get; private set; }
        public EState State { get; private set; }
        public bool Valid { get; private set; }

        System.Action<AgencyTrait> onHover;
        System.Action<AgencyTrait> onClick;

        public void SetTrait(AgencyTrait agencyTrait, System.Action<AgencyTrait> onHover, System.Action<AgencyTrait> onClick, bool isValid = true)
        {
            this.onHover = onHover;
            Trait = agencyTrait;
            Valid = isValid;

            textTraitName.tag = agencyTrait.LocalisationTitleTag;
            iconPolarity.sprite = agencyTrait.isNegative ? iconNegativeTrait : iconPositiveTrait;
            textTraitCost.text = $"{agencyTrait.pointsCost}";
            // A cost above zero uses negativeColor and anything else uses positiveColor, so a cost
            // of 2 is drawn in negativeColor and a cost of -1 in positiveColor.
            textTraitCost.color = agencyTrait.pointsCost > 0 ? negativeColor : positiveColor;
            // Valid must already be set, because SetState uses it to pick the animator.
            SetState(EState.Trait);
            
            // Listeners are cleared first, so reusing the button does not stack click handlers.
            button.onClick.RemoveAllListeners();
            if (onClick != null) button.onClick.AddListener(() => { onClick(agencyTrait); });
        }

        public void SetSlot(int slot)
        {
            // Clearing the callbacks makes hovering over an empty slot do nothing.
            onClick = null;
            onHover = null;

            textTraitSlot.tag = "Custom_Agency_Trait_Slot";
            // The slot number fills the "value" variable of the localised slot text.
            textTraitSlot.variables.Set("value", slot);
            SetState(EState.Slot);
            
            button.onClick.RemoveAllListeners();
        }

        void SetState(EState state)
        {
            State = state;
            bool hasTrait = State == EState.Trait;

            button.interactable = hasTrait;
            iconPolarity.gameObject.SetActive(hasTrait);
            textTraitName.gameObject.SetActive(hasTrait);
            textTraitCost.gameObject.SetActive(hasTrait);
            textTraitSlot.gameObject.SetActive(!hasTrait);

            // Valid only matters in trait mode; slot mode always uses the slot controller.
            var traitButtonAnimator = Valid ? animatorTraitButton : animatorTraitButtonDisabled;
            animator.runtimeAnimatorController = hasTrait ? traitButtonAnimator : animatorTraitSlot;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Passed to the Button so its own pointer handling runs alongside the hover callback.
            button.OnPointerEnter(eventData);
            if (onHover != null) onHover(Trait);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            button.OnPointerExit(eventData);
        }
    }
}
