/*
 * The sprite-swap counterpart of the colour-block asset. It holds a normal sprite, a SpriteState
 * for the other states, and an optional checkmark sprite. Each Apply method switches the control
 * to SpriteSwap and copies these in.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptableSpriteBlock : ScriptableObject
{
    [SerializeField] Sprite normalSprite;
    [SerializeField] SpriteState spriteBlock;
    [SerializeField] Sprite toggleSprite;

    public void ApplyToSelectable(Selectable selectable)
    {
        selectable.transition = Selectable.Transition.SpriteSwap;
        selectable.image.sprite = normalSprite;
        selectable.spriteState = spriteBlock;
    }

    public void ApplyToToggle (Toggle toggle)
    {
        toggle.transition = Selectable.Transition.SpriteSwap;
        toggle.image.sprite = normalSprite;
        toggle.spriteState = spriteBlock;

        // The checkmark sprite changes only when the graphic is an Image and toggleSprite is set.
        // Leaving toggleSprite empty keeps the existing checkmark.
        if(toggle.graphic != null && toggle.graphic is Image && toggleSprite != null)
        {
            Image image = toggle.graphic as Image;
            image.sprite = toggleSprite;
        }
    }

    public void ApplyToAdditionalTransition(ButtonMultistate multiButton, int transitionIndex = 0)
    {
        ButtonMultistate.AdditionalTransition[] additionalTransitions = multiButton.m_additionalTransitions;

        // Same bounds rule as the colour block: the index must be below the array length.
        if(additionalTransitions != null && additionalTransitions.Length >= transitionIndex + 1)
        {
            ButtonMultistate.AdditionalTransition additionalTransition = additionalTransitions[transitionIndex];
            
            Graphic graphic = additionalTransition.target;

            // A target that is not an Image, including a null one, is skipped entirely and keeps
            // its transition type.
            if(graphic is Image)
            {
                additionalTransition.transitionType = Selectable.Transition.SpriteSwap;
                (graphic as Image).sprite = normalSprite;
                additionalTransition.spriteState = spriteBlock;
            }
        }
    }
}
