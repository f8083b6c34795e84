// Stand-in for the DOTween tweening plug-in (DG.Tweening): the tween manager, driven by one hidden MonoBehaviour each frame.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public static class DOTween
    {
        // Tweens driven by the manager itself; tweens inside a sequence are driven by the sequence.
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent component;

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            Add(sequence);
            return sequence;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Create<float, float, FloatOptions>(getter, setter, endValue, duration, ValuePlugins.Lerp, null);
        }

        public static TweenerCore<double, double, NoOptions> To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return Create<double, double, NoOptions>(getter, setter, endValue, duration, ValuePlugins.Lerp, null);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Create<int, int, NoOptions>(getter, setter, endValue, duration, ValuePlugins.Lerp, null);
        }

        // Kills the tweens whose id or target is targetOrId; returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (var tween in tweens.ToArray())
            {
                if (tween.Matches(targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var tween in tweens)
            {
                if (tween.Matches(targetOrId) && (!alsoCheckIfIsPlaying || tween.isPlaying))
                    return true;
            }
            return false;
        }

        internal static TweenerCore<T1, T2, TPlugOptions> Create<T1, T2, TPlugOptions>(DOGetter<T2> getter, DOSetter<T2> setter, T2 endValue, float duration, System.Func<T2, T2, float, T2> lerp, Object target)
            where TPlugOptions : struct
        {
            var tweener = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, lerp);
            tweener.duration = duration;
            tweener.target = target;
            Add(tweener);
            return tweener;
        }

        static void Add(Tween tween)
        {
            if (component == null)
            {
                // Tweens die with the object that drove them (the engine was reset).
                foreach (var old in tweens)
                    old.isKilled = true;
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                component = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        // One frame: every live tween moves on by the frame's time (unscaled for SetUpdate(true)).
        internal static void Update()
        {
            float deltaTime = Time.deltaTime;
            float unscaledDeltaTime = Time.unscaledDeltaTime;
            foreach (var tween in tweens.ToArray())
            {
                if (tween.isKilled || tween.parent != null)
                    continue;
                try
                {
                    tween.Step(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
                }
                catch (System.Exception e)
                {
                    // A tween that cannot set its value is logged and killed; the others go on.
                    Debug.LogException(e);
                    tween.DoKill();
                }
            }
        }
    }

    // The hidden object whose Update drives the tweens.
    internal class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update();
        }
    }
}
