// Stand-in for the DOTween tweening plug-in (DG.Tweening): the ease types and their curves.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash,
        InFlash,
        OutFlash,
        InOutFlash
    }

    // The standard easing curves: each maps the fraction of time t (0..1) to the fraction of the change.
    internal static class Easing
    {
        /// <summary>
        /// Back and Elastic shapes are fixed here. DOTween takes the overshoot, amplitude and
        /// period from the tween's ease settings, which Evaluate has no way to receive.
        /// </summary>
        const float Back = 1.70158f;
        const float HalfPi = (float)(Math.PI / 2);
        const float Pi = (float)Math.PI;
        // Flash eases go start, end, start, end: three strokes ending at the end value.
        const int FlashStrokes = 3;

        internal static float Evaluate(Ease ease, AnimationCurve curve, float t)
        {
            // This stub reads the curve at t itself. DOTween scales t by the time of the curve's
            // last key, so a curve that ends before or after 1 behaves differently here.
            if (curve != null)
                return curve.Evaluate(t);
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * HalfPi);
                case Ease.OutSine: return MathF.Sin(t * HalfPi);
                case Ease.InOutSine: return -(MathF.Cos(Pi * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return InOutPower(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - MathF.Pow(1f - t, 3);
                case Ease.InOutCubic: return InOutPower(t, 3);
                case Ease.InQuart: return MathF.Pow(t, 4);
                case Ease.OutQuart: return 1f - MathF.Pow(1f - t, 4);
                case Ease.InOutQuart: return InOutPower(t, 4);
                case Ease.InQuint: return MathF.Pow(t, 5);
                case Ease.OutQuint: return 1f - MathF.Pow(1f - t, 5);
                case Ease.InOutQuint: return InOutPower(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f)
                        return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCirc: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? (1f - MathF.Sqrt(1f - 4f * t * t)) / 2f
                        : (MathF.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)) + 1f) / 2f;
                case Ease.InElastic: return 1f - OutElastic(1f - t);
                case Ease.OutElastic: return OutElastic(t);
                case Ease.InOutElastic: return t < 0.5f ? (1f - OutElastic(1f - 2f * t)) / 2f : (1f + OutElastic(2f * t - 1f)) / 2f;
                case Ease.InBack: return (Back + 1f) * t * t * t - Back * t * t;
                case Ease.OutBack: return 1f + (Back + 1f) * MathF.Pow(t - 1f, 3) + Back * (t - 1f) * (t - 1f);
                case Ease.InOutBack:
                    const float b2 = Back * 1.525f;
                    return t < 0.5f
                        ? 4f * t * t * ((b2 + 1f) * 2f * t - b2) / 2f
                        : ((2f * t - 2f) * (2f * t - 2f) * ((b2 + 1f) * (2f * t - 2f) + b2) + 2f) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                case Ease.Flash: return Flash(t, Ease.Linear);
                case Ease.InFlash: return Flash(t, Ease.InQuad);
                case Ease.OutFlash: return Flash(t, Ease.OutQuad);
                case Ease.InOutFlash: return Flash(t, Ease.InOutQuad);
                default: return t;
            }
        }

        static float InOutPower(float t, int power)
        {
            return t < 0.5f
                ? MathF.Pow(2f, power - 1) * MathF.Pow(t, power)
                : 1f - MathF.Pow(-2f * t + 2f, power) / 2f;
        }

        static float OutElastic(float t)
        {
            if (t <= 0f || t >= 1f)
                return t <= 0f ? 0f : 1f;
            return MathF.Pow(2f, -10f * t) * MathF.Sin((10f * t - 0.75f) * (2f * Pi / 3f)) + 1f;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
                return n * t * t;
            if (t < 2f / d)
                return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d)
                return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }

        /// <summary>
        /// DOTween takes the flash count and each stroke's power from the ease's overshoot and
        /// period. This stub always makes three strokes shaped by a set ease.
        /// </summary>
        static float Flash(float t, Ease stroke)
        {
            if (t >= 1f)
                return 1f;
            float s = t * FlashStrokes;
            int index = (int)s;
            float f = Evaluate(stroke, null, s - index);
            return index % 2 == 0 ? f : 1f - f;
        }
    }
}
