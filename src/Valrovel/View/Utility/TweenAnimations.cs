namespace Valrovel.View.Utility
{
    using System;
    using DG.Tweening;
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// Utility class for tween animations.
    /// </summary>
    public static class TweenAnimations
    {
        /// <summary>
        /// Simple animation timing (in seconds).
        /// </summary>
        public const float Simple = 0.1F;

        /// <summary>
        /// Average animation timing (in seconds).
        /// </summary>
        public const float Average = 0.25F;

        /// <summary>
        /// Complex animation timing (in seconds).
        /// </summary>
        public const float Complex = 0.45F;

        /// <summary>
        /// Tween group for the scale and fade tween method.
        /// </summary>
        [Serializable]
        public class TweenGroupFadeScale
        {
            /// <summary>
            /// The canvas group object.
            /// </summary>
            public CanvasGroup canvas;

            /// <summary>
            /// The rect object.
            /// </summary>
            public RectTransform rect;

            /// <summary>
            /// Start alpha for the fade.
            /// </summary>
            public float startAlpha;

            /// <summary>
            /// Starting scale value where the tween will stop.
            /// </summary>
            public float startScale = 1.5F;

            /// <summary>
            /// Set default values for the animation to begin.
            /// </summary>
            public void SetDefault()
            {
                // Each field is optional and a missing one is skipped. The tween helpers, though,
                // return an empty sequence if either field is missing.
                if (canvas != null)
                {
                    canvas.alpha = startAlpha;
                }

                if (rect != null)
                {
                    // The scale is uniform. With the default 1.5 the element begins one and a half
                    // times its size and tweens toward the scale passed in.
                    rect.localScale = Vector3.one * startScale;
                }
            }
        }

        /// <summary>
        /// Tween group for the scale and fade tween method.
        /// </summary>
        [Serializable]
        public class TweenGroupFadeMove
        {
            /// <summary>
            /// The canvas group object.
            /// </summary>
            public CanvasGroup canvas;

            /// <summary>
            /// The rect object.
            /// </summary>
            public RectTransform rect;

            /// <summary>
            /// Start alpha for the fade.
            /// </summary>
            public float startAlpha;

            /// <summary>
            /// Start position for the lerp.
            /// </summary>
            public Vector2 startPos;

            /// <summary>
            /// Set default values for the animation to begin.
            /// </summary>
            public void SetDefault()
            {
                if (canvas != null)
                {
                    canvas.alpha = startAlpha;
                }

                if (rect != null)
                {
                    // anchoredPosition is the position relative to the anchors, so startPos is
                    // measured in that space, not in world space.
                    rect.anchoredPosition = startPos;
                }
            }
        }

        /// <summary>
        /// Tween group for the scale and fade tween method.
        /// </summary>
        [Serializable]
        public class TweenGroupFadeMoveText
        {
            /// <summary>
            /// The text object.
            /// </summary>
            public TextMeshProUGUI text;

            /// <summary>
            /// The rect object.
            /// </summary>
            public RectTransform rect;

            /// <summary>
            /// Start alpha for the fade.
            /// </summary>
            public float startAlpha;

            /// <summary>
            /// Start position for the lerp.
            /// </summary>
            public Vector2 startPos;

            /// <summary>
            /// Set default values for the animation to begin.
            /// </summary>
            public void SetDefault()
            {
                if (text != null)
                {
                    // Only the text's alpha is set, so a fade here affects this text alone and not
                    // its siblings.
                    text.alpha = startAlpha;
                }

                if (rect != null)
                {
                    rect.anchoredPosition = startPos;
                }
            }
        }

        /// <summary>
        /// Tween utility for scaling and fading a group.
        /// </summary>
        /// <param name="group">The animation group to pull from.</param>
        /// <param name="scale">The scale to end at.</param>
        /// <param name="fade">The fade value to end at.</param>
        /// <param name="time">The time the animation should take.</param>
        /// <returns>Tween sequence containing the animations.</returns>
        public static Sequence ScaleAndFade(this TweenGroupFadeScale group, float scale = 1F, float fade = 1F, float time = Average)
        {
            // The start values are always applied first, so calling this twice restarts from
            // startAlpha and startScale rather than from the current values.
            group.SetDefault();
            return ScaleAndFade(group.rect, group.canvas, scale, fade, time);
        }

        /// <summary>
        /// Tween utility for scaling and fading a group.
        /// </summary>
        /// <param name="rect">The rect to scale. Will return an empty sequence if the object is null.</param>
        /// <param name="cg">The canvas group to fade. Will return an empty sequence if the object is null.</param>
        /// <param name="scale">The scale to end at.</param>
        /// <param name="fade">The fade value to end at.</param>
        /// <param name="time">The time the animation should take.</param>
        /// <param name="scaleEase">The easing curve type for the scale animation.</param>
        /// <returns>Tween sequence containing the animations.</returns>
        public static Sequence ScaleAndFade(RectTransform rect, CanvasGroup cg, float scale, float fade, float time, Ease scaleEase = Ease.OutBack)
        {
            var sequence = DOTween.Sequence();

            // If either target is missing, nothing is animated; the empty sequence still lets
            // callers chain on it without null checks.
            if (rect == null || cg == null)
            {
                return sequence;
            }

            // Join places both tweens at the sequence start, so scale and fade run together over
            // the same time. OutBack overshoots the target scale slightly before it settles.
            sequence.Join(rect.DOScale(scale, time).SetEase(scaleEase));
            sequence.Join(cg.DOFade(fade, time).SetEase(Ease.OutQuad));

            return sequence;
        }

        /// <summary>
        /// Tween utility for moving and fading a group.
        /// </summary>
        /// <param name="group">The animation group to pull from.</param>
        /// <param name="pos">The position to lerp to.</param>
        /// <param name="fade">The fade value to end at.</param>
        /// <param name="time">The time the animation should take.</param>
        /// <param name="setDefault">True to initially set the values of the group before animating.</param>
        /// <returns>Tween sequence containing the animations.</returns>
        public static Sequence MoveAndFade(this TweenGroupFadeMove group, Vector2 pos, float fade = 1F, float time = Average, bool setDefault = true)
        {
            // Passing false animates from the current values, which lets a move continue without
            // jumping back to the start.
            if (setDefault)
            {
                group.SetDefault();
            }

            return MoveAndFade(group.rect, group.canvas, pos, fade, time);
        }

        /// <summary>
        /// Tween utility for scaling and fading a group.
        /// </summary>
        /// <param name="rect">The rect to scale. Will return an empty sequence if the object is null.</param>
        /// <param name="cg">The canvas group to fade. Will return an empty sequence if the object is null.</param>
        /// <param name="pos">The position to lerp to.</param>
        /// <param name="fade">The fade value to end at.</param>
        /// <param name="time">The time the animation should take.</param>
        /// <returns>Tween sequence containing the animations.</returns>
        public static Sequence MoveAndFade(RectTransform rect, CanvasGroup cg, Vector2 pos, float fade, float time)
        {
            var sequence = DOTween.Sequence();

            if (rect == null || cg == null)
            {
                return sequence;
            }

            // OutBack also overshoots here, going a little past pos before settling on it.
            sequence.Join(rect.DOAnchorPos(pos, time).SetEase(Ease.OutBack));
            sequence.Join(cg.DOFade(fade, time).SetEase(Ease.OutQuad));

            return sequence;
        }

        /// <summary>
        /// Tween utility for moving and fading a group.
        /// </summary>
        /// <param name="group">The animation group to pull from.</param>
        /// <param name="pos">The position to lerp to.</param>
        /// <param name="fade">The fade value to end at.</param>
        /// <param name="time">The time the animation should take.</param>
        /// <param name="setDefault">True to initially set the values of the group before animating.</param>
        /// <returns>Tween sequence containing the animations.</returns>
        public static Sequence MoveAndFade(this TweenGroupFadeMoveText group, Vector2 pos, float fade, float time, bool setDefault = true)
        {
            if (setDefault)
            {
                group.SetDefault();
            }

            // Calls the TextMeshProUGUI overload, which fades the text alpha instead of a canvas
            // group.
            return MoveAndFade(group.rect, group.text, pos, fade, time);
        }

        /// <summary>
        /// Tween utility for scaling and fading a group.
        /// </summary>
        /// <param name="rect">The rect to scale. Will return an empty sequence if the object is null.</param>
        /// <param name="text">The text to fade. Will return an empty sequence if the object is null.</param>
        /// <param name="pos">The position to lerp to.</param>
        /// <param name="fade">The fade value to end at.</param>
        /// <param name="time">The time the animation should take.</param>
        /// <returns>Tween sequence containing the animations.</returns>
        public static Sequence MoveAndFade(RectTransform rect, TextMeshProUGUI text, Vector2 pos, float fade, float time)
        {
            var sequence = DOTween.Sequence();

            if (rect == null || text == null)
            {
                return sequence;
            }

            sequence.Join(rect.DOAnchorPos(pos, time).SetEase(Ease.OutBack));
            sequence.Join(text.DOFade(fade, time).SetEase(Ease.OutQuad));

            return sequence;
        }

        /// <summary>
        /// Tween utiltiy for blueprint vector lines.
        /// </summary>
        /// <param name="lines">Lines component to tween.</param>
        /// <param name="height">Height to move towards.</param>
        /// <param name="radius">Radius to move towards.</param>
        /// <param name="time">Time of the tween.</param>
        /// <returns>Tween.</returns>
        public static Tween DOPositions(this BlueprintVectorLines lines, float height, float radius, float time)
        {
            // Unlike the sequence helpers, these return null for a missing target, so callers must
            // check before chaining.
            if (lines == null)
            {
                return null;
            }

            // Only the height is tweened; the radius is fixed at the target value and applied on
            // every step, so it jumps at the first update.
            return DOTween.To(() => lines.Height, x => lines.SetPositions(x, radius), height, time);
        }

        /// <summary>
        /// Tween utiltiy for blueprint vector lines.
        /// </summary>
        /// <param name="lines">Lines component to tween.</param>
        /// <param name="height">Height to move towards.</param>
        /// <param name="time">Time of the tween.</param>
        /// <returns>Tween.</returns>
        public static Tween DOHeight(this BlueprintVectorLines lines, float height, float time)
        {
            if (lines == null)
            {
                return null;
            }

            return DOTween.To(() => lines.Height, lines.SetHeight, height, time);
        }

        /// <summary>
        /// Tween utiltiy for blueprint vector lines.
        /// </summary>
        /// <param name="lines">Lines component to tween.</param>
        /// <param name="alpha">Alpha to move towards.</param>
        /// <param name="time">Time of the tween.</param>
        /// <returns>Tween.</returns>
        public static Tween DOFade(this BlueprintVectorLines lines, float alpha, float time)
        {
            if (lines == null)
            {
                return null;
            }

            // DOTween.To reads the start value through the getter when the tween starts, so it
            // begins from whatever alpha is current then.
            return DOTween.To(() => lines.Alpha, x => lines.Alpha = x, alpha, time);
        }
    }
}
