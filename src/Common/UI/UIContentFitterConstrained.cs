using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes its rect to the preferred size of its content, as a content size fitter would, but no
/// larger than MaxWidth and MaxHeight (0 = no limit).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIContentFitterConstrained : MonoBehaviour
{
    [SerializeField] private float maxWidth;
    [SerializeField] private float maxHeight;

    public float MaxWidth
    {
        get => maxWidth;
        set
        {
            maxWidth = value;
            Fit();
        }
    }

    public float MaxHeight
    {
        get => maxHeight;
        set
        {
            maxHeight = value;
            Fit();
        }
    }

    private void OnEnable()
    {
        Fit();
    }

    private void Fit()
    {
        RectTransform rect = (RectTransform)transform;
        float width = 0f;
        float height = 0f;
        foreach (ILayoutElement element in GetComponents<ILayoutElement>())
        {
            width = Mathf.Max(width, element.preferredWidth);
            height = Mathf.Max(height, element.preferredHeight);
        }

        if (maxWidth > 0f)
        {
            width = Mathf.Min(width, maxWidth);
        }

        if (maxHeight > 0f)
        {
            height = Mathf.Min(height, maxHeight);
        }

        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }
}
