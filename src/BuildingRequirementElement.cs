/*
 * Exposes a requirement's text label and its Animator so callers can fill in the text and play its
 * animations.
 */
using UnityEngine;

public class BuildingRequirementElement : MonoBehaviour
{
    [SerializeField]
    private TextSetter requirementTextSetter;

    [SerializeField] private Animator _animator;

    public string requirementText
    {
        set
        {
            if (requirementTextSetter != null)
            {
                requirementTextSetter.text = value;
            }
        }
    }

    public Animator animator
    {
        get
        {
            return _animator;
        }
    }
}
