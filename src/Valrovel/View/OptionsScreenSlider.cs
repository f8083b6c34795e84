/*
 * Drives one options row holding a slider with decrease and increase buttons, a value label and a
 * fill colour that changes at the minimum. One of the two Setup overloads configures it: the float
 * version shows one decimal, and the int version rounds and can add a percent sign. Both route
 * slider changes to the caller's callback and then redraw the slider. RecordPrevious,
 * RestorePrevious and HasChanged let the options screen detect and undo edits, and RestoreDefault
 * returns the slider to the value given at setup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class OptionsScreenSlider : OptionsScreenInteractable
    {
        [Space]
        [Header("Controls")]
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private TextSetter valueTextSetter;
        [Space]
        [SerializeField]
        private Button decreaseButton;
        [SerializeField]
        private UIOnClicks decreaseEvents;
        [SerializeField]
        private Button increaseButton;
        [SerializeField]
        private UIOnClicks increaseEvents;
        [Header("Slider Visuals")]
        [SerializeField]
        private Color defaultColor; // The default slider fill color
        [SerializeField]
        private Color emptyColor;   // The fill color to show at the minimum of the slider

        /// <summary>
        /// Step applied by the arrow buttons and by NavigateLeft and NavigateRight.
        /// </summary>
        private float increment;

        private float defaultValue;
        private float previousValue;
        private Action<bool> onRestoreValue;

        /// <summary>
        /// Time of the last TryPlaySliderSound call, used to detect rapid repeated steps.
        /// </summary>
        private float lastTime;

        public override void Initialise(string nameTag, string tooltipTag, Action<OptionsScreenInteractable> onHover = null)
        {
            // Call the base version
            base.Initialise(nameTag, tooltipTag, onHover);

            // Add the custom onHover events to the increment arrows
            if (onHover != null)
            {
                // The arrow buttons report hover as this row, so hovering them behaves like
                // hovering the row itself.
                decreaseEvents.onHover.AddListener(() => onHover(this));
                increaseEvents.onHover.AddListener(() => onHover(this));
            }
        }

        public void Setup(float minValue, float maxValue, float initialValue, float increment, Action<float> onValueChanged, float defaultValue = 0, Action<bool> onRestoreValue = null)
        {
            // Slider settings
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = false;
            slider.value = initialValue;

            // Set initial text
            SetValueText(initialValue, false);

            // Register on value changed action
            this.increment = increment;
            this.defaultValue = defaultValue;
            previousValue = initialValue;
            // Slider changes go to the caller first and then redraw the slider; SetValue writes
            // the value without notifying, so this listener does not fire again.
            slider.onValueChanged.AddListener(delegate (float value)
            {
                onValueChanged(value);
                SetValue(value);
            });

            this.onRestoreValue = onRestoreValue;

            // Setup the increment/decrement buttons
            SetupIncrementButtons();
        }

        public void Setup(int minValue, int maxValue, int initialValue, int increment, Action<int> onValueChanged, int defaultValue = 0, bool isPercentage = false, Action<bool> onRestoreValue = null)
        {
            // Slider settings
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = true;
            slider.value = initialValue;


            // Set initial text
            SetValueText(initialValue, isPercentage, false);

            // Set initial text
            SetValueText(initialValue, isPercentage, false);
            SetSliderVisuals();

            // Register on value changed action
            this.increment = increment;
            this.defaultValue = defaultValue;
            previousValue = initialValue;
            slider.onValueChanged.AddListener(delegate (float value)
            {
                // The slider works in floats even with wholeNumbers set, so the value is rounded
                // before it reaches the int callback.
                int roundedValue = Mathf.RoundToInt(value);
                onValueChanged(roundedValue);
                SetValue(roundedValue, isPercentage);
            });

            this.onRestoreValue = onRestoreValue;

            // Setup the increment/decrement buttons
            SetupIncrementButtons();
        }

        public void SetValue(float value)
        {
            // SetValueWithoutNotify updates the slider without raising onValueChanged, so outside
            // code can set the value without calling the settings callback.
            slider.SetValueWithoutNotify(value);
            SetSliderVisuals();
            SetValueText(value, true);
        }

        public void SetValue(int value, bool isPercentage)
        {
            slider.SetValueWithoutNotify(value);
            SetSliderVisuals();
            SetValueText(value, isPercentage, true);
        }

        public void SetupIncrementButtons()
        {
            decreaseButton.onClick.RemoveAllListeners();
            increaseButton.onClick.RemoveAllListeners();

            decreaseButton.onClick.AddListener(() => NavigateLeft());
            increaseButton.onClick.AddListener(() => NavigateRight());
        }

        /// <summary>
        /// Plays the highlight sound only when this call comes within 0.15 seconds of the previous
        /// one: calls at 1.00 and 1.10 play on the second call, while calls at 1.00 and 1.30 stay
        /// silent. lastTime is updated either way.
        /// </summary>
        public void TryPlaySliderSound()
        {
            // check to see if the button auto-repeat threshold has been met
            if (Time.time - lastTime > 0.15f)
            {
                lastTime = Time.time;
            }
            else
            {
                lastTime = Time.time;
                AudioManager.Instance.Play(AudioClipId.UI_SFX_Highlight);
            }
        }

        private void SetValueText(float value, bool playAudio)
        {
            // The value always shows one decimal place, so 3 is shown as "3.0".
            valueTextSetter.text = string.Format("{0:0.0}", value);
            if (playAudio)
            {
                TryPlaySliderSound();
            }
        }

        private void SetValueText(int value, bool isPercentage, bool playAudio)
        {
            valueTextSetter.text = value.ToString();
            if (isPercentage)
            {
                valueTextSetter.text += "%";
            }
            if (playAudio)
            {
                TryPlaySliderSound();
            }
        }

        private void SetSliderVisuals()
        {
            // Compares the value and the minimum with Mathf.Approximately, so float rounding near
            // the bottom still shows the empty colour.
            if (Mathf.Approximately(slider.value, slider.minValue))
            {
                slider.image.color = emptyColor;
            }
            else
            {
                slider.image.color = defaultColor;
            }
        }

        public override void NavigateLeft()
        {
            // Setting value clamps to the slider range and raises onValueChanged, so a step also
            // runs the Setup listener; stepping down from the minimum leaves the value unchanged.
            slider.value -= increment;
            SetSliderVisuals();

            TryPlaySliderSound();
        }

        public override void NavigateRight()
        {
            slider.value += increment;
            SetSliderVisuals();

            TryPlaySliderSound();
        }

        public override void RestoreDefault()
        {
            // Assigning the value fires the change listener, and onRestoreValue then gets true to
            // mark a reset to default.
            slider.value = defaultValue;
            onRestoreValue?.Invoke(true);
        }

        public override void RecordPrevious()
        {
            previousValue = slider.value;
        }

        public override void RestorePrevious()
        {
            // Assigning the value fires the change listener, and onRestoreValue gets false to tell
            // this undo apart from a reset to default.
            slider.value = previousValue;
            onRestoreValue?.Invoke(false);
        }

        public override bool HasChanged()
        {
            // Any difference larger than Mathf.Epsilon from the recorded value counts as a change.
            return Math.Abs(previousValue - slider.value) > Mathf.Epsilon;
        }
    }
}
