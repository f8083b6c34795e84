/*
 * Shows a contractor's name, status and favour, animating the favour slider from a starting value
 * to a target. Setup snaps the slider to the start and records the target, and Update then eases
 * the slider toward that target every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContractorRelationshipElement : MonoBehaviour
{
    [SerializeField]
    private AutoLocalise nameAutoLocalise;
    [SerializeField]
    private AutoLocalise statusAutoLocalise;

    [SerializeField]
    private Slider favourSlider;
    [SerializeField, Range(0f, 1f)]
    private float favourSliderSmoothing;
    private float favourSliderTargetNormalizedValue;
    private float favourSliderVelocity;

    public string nameTag
    {
        set
        {
            nameAutoLocalise.tag = value;
        }
    }

    public string statusTag
    {
        set
        {
            statusAutoLocalise.tag = value;
        }
    }

    public void Setup(string nameTag, string statusTag, int favourFrom, int favourTo, float smoothingOverride = -1f)
    {
        this.nameTag = nameTag;
        this.statusTag = statusTag;

        // The slider jumps to the start value at once and then eases toward the target. For
        // example, Setup with 20 and 80 shows 0.2, then glides to 0.8.
        favourSlider.normalizedValue = IntPercentToFloat(favourFrom);
        favourSliderTargetNormalizedValue = IntPercentToFloat(favourTo);
        // Resetting the velocity stops momentum from an earlier animation carrying into the new
        // one.
        favourSliderVelocity = 0f;
        // A negative override keeps the current smoothing. A non-negative one overwrites the
        // field, so it also applies to later Setup calls that pass no override.
        if (smoothingOverride >= 0)
        {
            favourSliderSmoothing = smoothingOverride;
        }
    }

    private float IntPercentToFloat(int percent)
    {
        // Whole percents map to 0..1 and are clamped: 150 gives 1 and -10 gives 0.
        return Mathf.Clamp01((float)percent / 100);
    }

    private void Update()
    {
        // Runs every frame even after the target is reached, and it keeps the slider pinned there.
        favourSlider.normalizedValue = Mathf.SmoothDamp(favourSlider.normalizedValue, favourSliderTargetNormalizedValue, ref favourSliderVelocity, favourSliderSmoothing);
    }
}
