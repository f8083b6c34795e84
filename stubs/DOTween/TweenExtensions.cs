// Stand-in for the DOTween tweening plug-in (DG.Tweening): controlling tweens, their settings and callbacks, and building sequences.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        // A tween inside a sequence is controlled through its sequence, so the controls below leave it alone.
        static bool Controllable(Tween t)
        {
            return t != null && !t.isKilled && t.parent == null;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t))
                return;
            if (complete)
                t.DoComplete(false);
            t.DoKill();
        }

        public static void Complete(this Tween t, bool withCallbacks = false)
        {
            if (Controllable(t))
                t.DoComplete(withCallbacks);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Controllable(t))
                t.isPlaying = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Controllable(t) && !t.isPlaying && !t.isComplete)
            {
                t.isPlaying = true;
                if (t.isStarted)
                    Tween.Fire(t.onPlay);
            }
            return t;
        }

        public static void Restart(this Tween t)
        {
            if (!Controllable(t))
                return;
            t.Rewind();
            t.isPlaying = true;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && !t.isKilled;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.isComplete;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && !t.isKilled && t.isPlaying;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null)
                return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        // For coroutines: waits until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t, bool returnCustomYieldInstruction = false)
        {
            // The flag is ignored here: a custom yield instruction comes back either way, and it
            // stops waiting at once for a null tween.
            return new WaitForTweenCompletion(t);
        }

        class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            public WaitForTweenCompletion(Tween tween)
            {
                this.tween = tween;
            }

            public override bool keepWaiting
            {
                get { return tween != null && tween.active && !tween.isComplete; }
            }
        }
    }

    /// <summary>
    /// None of these setters checks the tween first. A null tween throws here, and a killed one is
    /// still changed, whereas DOTween returns either one unchanged.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            t.easeCurve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.easeCurve = animCurve;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        // TRUE runs the tween on unscaled time, so it plays while the game's time scale is changed.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            t.SetFrom();
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onPlay = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.InsertTween(s.duration, t);
            return s;
        }

        // At the same time as the last tween, callback or interval added.
        public static Sequence Join(this Sequence s, Tween t)
        {
            s.InsertTween(s.LastInsertTime, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.InsertTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            s.AddIntervalFirst(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.AddCallback(atPosition, callback);
            return s;
        }

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallbackFirst(callback);
            return s;
        }
    }
}
