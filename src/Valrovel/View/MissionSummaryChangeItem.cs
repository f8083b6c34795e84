/*
 * Shows a signed change amount beside a summary reward row and can tween it. Prepare sets the
 * starting text, and DOValue counts from the last value stored by SetValue to a target, rewriting
 * the text on every step. A zero amount leaves the text empty.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    /// <summary>
    /// Mission summary change item.
    /// </summary>
    public class MissionSummaryChangeItem : MonoBehaviour
    {
        [SerializeField] private TextSetter textValue;

        private int value;

        /// <summary>
        /// Prepare the specified pair and value.
        /// </summary>
        /// <param name="pair">Pair.</param>
        /// <param name="value">Value.</param>
        /// <param name="format">Format.</param>
        public void Prepare(MissionSummaryRewardItem pair, int value, string format)
        {
            // With zero, the empty text stays visible only when the paired reward item is active,
            // so the two stay in step.
            if (value != 0)
            {
                this.SetValue(format, value);
                this.textValue.gameObject.SetActive(true);
            }
            else
            {
                this.textValue.text = string.Empty;
                this.textValue.gameObject.SetActive(pair.gameObject.activeSelf);
            }
        }

        private void SetValue(string format, int value)
        {
            if (value == 0)
            {
                this.textValue.text = string.Empty;
            }
            else
            {
                // The format gets the sign as its first argument and the value unchanged as its
                // second; for -5 it receives "-" and -5.
                var sign = value >= 0 ? "+" : "-";
                this.textValue.text = string.Format(format, sign, value);
            }

            this.value = value;
        }

        /// <summary>
        /// Dos the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="format">Format.</param>
        /// <param name="value">Value.</param>
        /// <param name="duration">Duration.</param>
        public Tween DOValue(string format, int value, float duration)
        {
            // The getter reads the stored value, so the tween starts from the last SetValue and
            // each integer step rewrites the text.
            return DOTween.To(
                () => this.value,
                x => this.SetValue(format, x),
                value,
                duration);
        }
    }
}
