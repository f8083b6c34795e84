/*
 * Shows one building modifier as text whose colour marks it as a gain or a loss. Callers set the
 * text, then pick a colour with SetState.
 */
using UnityEngine;

public class BuildingModifierElement : MonoBehaviour
{
    [SerializeField]
    private TextSetter buildingModifierTextSetter;

    [Header("Icons")]
    [Header("Colors"), SerializeField]
    private Color positiveColor;
    [SerializeField]
    private Color negativeColor;

    public string buildingModifierText
    {
        set
        {
            if (buildingModifierTextSetter != null)
            {
                buildingModifierTextSetter.text = value;
            }
        }
    }

    public enum EState
    {
        Positive,
        Negative
    }

    public void SetState(EState state)
    {
        // Only the colour changes here; the text is left as it was. The two colours come from the
        // inspector.
        switch (state)
        {
            case EState.Positive:
                buildingModifierTextSetter.color = positiveColor;
                break;
            case EState.Negative:
                buildingModifierTextSetter.color = negativeColor;
                break;
        }
    }

}
