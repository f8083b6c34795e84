/*
 * An asset holding a colour-tint setup to copy onto UI controls: a base colour for the target
 * graphic, a ColorBlock of state tints, and a separate colour for a toggle's checkmark graphic.
 * Each Apply method forces the ColorTint transition and overwrites the control's colours. The
 * multistate overloads write into one entry of the control's additional transition array, chosen
 * by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptableColorBlock : ScriptableObject
{
    [SerializeField] Color targetColor;
    [SerializeField] ColorBlock colorBlock;
    [Space]
    [SerializeField] Color toggleColor;

    public void ApplyToSelectable(Selectable selectable)
    {
        selectable.transition = Selectable.Transition.ColorTint;
        selectable.targetGraphic.color = targetColor;
        selectable.colors = colorBlock;
    }

    public void ApplyToToggle(Toggle toggle)
    {
        toggle.transition = Selectable.Transition.ColorTint;
        toggle.targetGraphic.color = targetColor;
        toggle.colors = colorBlock;

        // The checkmark graphic is optional on a Toggle, so toggleColor is applied only when one
        // is assigned.
        if (toggle.graphic != null)
        {
            toggle.graphic.color = toggleColor;
        }
    }

    public void ApplyToAdditionalTransition(ButtonMultistate multiButton, int transitionIndex = 0)
    {
        ButtonMultistate.AdditionalTransition[] additionalTransitions = multiButton.m_additionalTransitions;

        // Acts as the bounds check: index 2, for example, needs at least three entries. A null
        // array or an index past the end leaves the button unchanged.
        if (additionalTransitions != null && additionalTransitions.Length >= transitionIndex + 1)
        {
            ButtonMultistate.AdditionalTransition additionalTransition = additionalTransitions[transitionIndex];
            additionalTransition.transitionType = Selectable.Transition.ColorTint;
            additionalTransition.colorBlock = colorBlock;

            // The transition type and ColorBlock are written even when no target graphic is set;
            // only the colour waits for one.
            if (additionalTransition.target != null)
            {
                additionalTransition.target.color = targetColor;
            }
        }
    }

    public void ApplyToAdditionalTransition(ToggleMultistate multiToggle, int transitionIndex = 0)
    {
        ToggleMultistate.AdditionalTransition[] additionalTransitions = multiToggle.m_additionalTransitions;

        if (additionalTransitions != null && additionalTransitions.Length >= transitionIndex + 1)
        {
            ToggleMultistate.AdditionalTransition additionalTransition = additionalTransitions[transitionIndex];
            additionalTransition.transitionType = Selectable.Transition.ColorTint;
            additionalTransition.target.color = targetColor;
            additionalTransition.colorBlock = colorBlock;
        }

        // The toggle's own graphic is recoloured even when the index is out of range.
        if (multiToggle.graphic != null)
        {
            multiToggle.graphic.color = toggleColor;
        }
    }
}
