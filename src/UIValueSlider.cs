using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Updates a value presetnation as the slider changes.
/// </summary>
public class UIValueSlider : MonoBehaviour
{
    [SerializeField]
    protected Slider slider;

    [SerializeField]
    protected TextSetter valueText;

    void Awake()
    {
        slider.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Uses the default number format, so no rounding is applied.
    /// </summary>
    void OnValueChanged(float value)
    {
        //Set value text
        valueText.text = value.ToString();
    }
}
