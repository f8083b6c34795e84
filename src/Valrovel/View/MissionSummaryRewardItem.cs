/*
 * Shows one reward as a background colour, an icon and a number text, and returns tweens that
 * recolour or scale that text or count the number up to a target. The last number set is kept in
 * value, so each counting tween starts from the figure already on screen.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valrovel.View
{
    public class MissionSummaryRewardItem : MonoBehaviour
    {
        [SerializeField]
        private Image background;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private TextSetter textValue;

        /// <summary>
        /// The last number passed to SetValue; SetSpriteAndText changes the text but leaves this
        /// number as it was.
        /// </summary>
        private int value;

        public void SetBackgroundColor (Color c)
        {
            background.color = c;
        }

        public void SetSpriteAndText (Sprite sprite, string text)
        {
            this.icon.sprite = sprite;
            this.textValue.text = text;
        }

        public void SetValue (string format, int value)
        {
            this.textValue.text = string.Format (format, value);
            this.value = value;
        }

        public Tween DOColor (Color endValue, float duration)
        {
            return this.textValue.DOColor (endValue, duration);
        }

        public Tween DOValueScale (float endValue, float duration)
        {
            return this.textValue.transform.DOScale (endValue, duration);
        }

        public Tween DOValue (int value, float duration, string tag, Dictionary<string, string> args)
        {
            // Seeds the "value" argument so the key exists before the first step; the caller's
            // dictionary is changed in place and ends up holding the last counted value.
            if (!args.ContainsKey ("value"))
            {
                args.Add ("value", this.value.ToString ());
            }

            return DOTween.To (() => this.value, (int x) =>
            {
                // Each step writes x into the arguments, localises the tag, and then uses the
                // localised string as the format for SetValue, which formats it again with x as
                // {0}.
                args["value"] = x.ToString ();
                string localised = ScriptableObjectSingleton<Localisation>.instance.Localise (tag, args);
                this.SetValue (localised, x);
            }, value, duration);
        }

        public Tween DOValue (string format, int value, float duration)
        {
            // Counts the same way without localisation; the format receives x as {0}.
            return DOTween.To (() => this.value, (int x) => this.SetValue (format, x), value, duration);
        }
    }
}
