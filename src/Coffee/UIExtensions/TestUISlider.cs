/*
 * Test harness for two UISlider components. The button resets slider01 and sets its value to 0.33,
 * while RandomizeValue feeds both sliders fresh random numbers.
 */
namespace Coffee.UIExtensions
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class TestUISlider : MonoBehaviour
    {
        [SerializeField]
        private UISlider slider01 = null;

        [SerializeField]
        private UISlider slider02 = null;

        [SerializeField]
        private Button button = null;

        private void Awake()
        {
            // button must be assigned in the inspector, or Awake throws here.
            button.onClick.AddListener(SetValues);
        }

        public void RandomizeValue()
        {
            // Each draw is bounded by the previous one, so startValue <= value <= fillAmount <=
            // endValue <= 250; for example endValue 200, value 80, startValue 30, fillAmount 150.
            float endValue = Random.Range(0f, 250f);
            float value = Random.Range(0f, endValue);
            float startValue = Random.Range(0f, value);
            float fillAmount = Random.Range(value, endValue);

            // Unassigned sliders are skipped, so either field may be left empty.
            if (slider01)
            {
                slider01.SetValues(value, endValue, startValue, fillAmount);
            }

            endValue = Random.Range(0f, 250f);
            value = Random.Range(0f, endValue);
            startValue = Random.Range(0f, value);
            fillAmount = Random.Range(value, endValue);

            if (slider02)
            {
                slider02.SetValues(value, endValue, startValue, fillAmount);
            }
        }

        public void SetValues()
        {
            if (slider01)
            {
                slider01.ResetValues();
                slider01.value = 0.33f;
            }
        }
    }
}
