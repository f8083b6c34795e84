// Stand-in for the DOTween tweening plug-in (DG.Tweening): the DO* shortcuts that tween the engine's components, and the inspector-set animation component.
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Kills the tweens started on this target; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create<Vector3, Vector3, VectorOptions>(() => target.position, x => target.position = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create<Vector3, Vector3, VectorOptions>(() => target.localPosition, x => target.localPosition = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, y, p.z);
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.localPosition.z, z =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(p.x, p.y, z);
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create<Vector3, Vector3, VectorOptions>(() => target.localScale, x => target.localScale = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Turns the shortest way round to the given local euler angles.
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Create<Quaternion, Vector3, QuaternionOptions>(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, ValuePlugins.LerpAngles, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, string property, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, int propertyID, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.GetFloat(propertyID), x => target.SetFloat(propertyID, x), endValue, duration, ValuePlugins.Lerp, target);
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.alpha, x => target.alpha = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Create<Color, Color, ColorOptions>(() => target.color, x => target.color = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.color.a, a =>
            {
                var c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            return DOTween.Create<float, float, FloatOptions>(() => target.fillAmount, x => target.fillAmount = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => new Vector2(target.preferredWidth, target.preferredHeight), x =>
            {
                target.preferredWidth = x.x;
                target.preferredHeight = x.y;
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        // With snapping the position moves in whole units.
        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.anchoredPosition.x, x =>
            {
                target.anchoredPosition = new Vector2(snapping ? Mathf.Round(x) : x, target.anchoredPosition.y);
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.anchoredPosition.y, y =>
            {
                target.anchoredPosition = new Vector2(target.anchoredPosition.x, y);
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.anchorMin, x => target.anchorMin = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.anchorMax, x => target.anchorMax = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DONormalizedPos(this ScrollRect target, Vector2 endValue, float duration)
        {
            return DOTween.Create<Vector2, Vector2, VectorOptions>(() => target.normalizedPosition, x => target.normalizedPosition = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.value, x => target.value = x, endValue, duration, ValuePlugins.Lerp, target);
        }
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            return DOTween.Create<float, float, FloatOptions>(() => target.volume, x => target.volume = x, endValue, duration, ValuePlugins.Lerp, target);
        }

        // Tweens an exposed parameter of the mixer.
        public static TweenerCore<float, float, FloatOptions> DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() =>
            {
                target.GetFloat(floatName, out float current);
                return current;
            }, x => target.SetFloat(floatName, x), endValue, duration, ValuePlugins.Lerp, target);
        }
    }

    public static class DOTweenModuleTMP
    {
        public static TweenerCore<float, float, FloatOptions> DOFaceFade(this TMP_Text target, float endValue, float duration)
        {
            return DOTween.Create<float, float, FloatOptions>(() => target.faceColor.a, a =>
            {
                var c = target.faceColor;
                target.faceColor = new Color(c.r, c.g, c.b, a);
            }, endValue, duration, ValuePlugins.Lerp, target);
        }

        // Writes the new text over the current one, character by character.
        public static TweenerCore<string, string, StringOptions> DOText(this TMP_Text target, string endValue, float duration)
        {
            // Rich-text tags are written one character at a time like any other text, whereas
            // DOTween's DOText, with its default settings, writes each tag whole.
            return DOTween.Create<string, string, StringOptions>(() => target.text, x => target.text = x, endValue, duration, ValuePlugins.Lerp, target);
        }
    }

    // A tween set up in the inspector; the scenes that would set one up are not here, so it holds none.
    public class DOTweenAnimation : MonoBehaviour
    {
    }
}
