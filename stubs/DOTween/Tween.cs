// Stand-in for the DOTween tweening plug-in (DG.Tweening): tweens, tweeners and sequences and how they move through time.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        public TweenCallback onComplete;
        public TweenCallback onKill;
        public TweenCallback onPlay;
        public TweenCallback onStart;
        public TweenCallback onUpdate;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType;
        internal AnimationCurve easeCurve;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool isPlaying = true;
        internal bool isStarted;
        internal bool isComplete;
        internal bool isKilled;
        internal Sequence parent;
        // Time since the start, all loops included.
        internal float elapsed;

        public bool active { get { return !isKilled; } }

        // Time within the current loop.
        public float position { get; private set; }

        // Inside a sequence an infinite loop counts as one.
        internal int Loops { get { return loops < 0 && parent != null ? 1 : loops; } }

        internal float FullDuration { get { return Loops < 0 ? float.PositiveInfinity : duration * Loops; } }

        // A callback that throws is logged, and the tween goes on.
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
                return;
            try
            {
                callback();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal bool Matches(object targetOrId)
        {
            return Equals(id, targetOrId) || Equals(target, targetOrId);
        }

        // One frame of a tween that the manager drives.
        internal void Step(float deltaTime)
        {
            if (!isPlaying || isComplete)
                return;
            elapsed += deltaTime * timeScale;
            Goto(elapsed, true, true);
            if (!isKilled && isComplete && autoKill)
                DoKill();
        }

        // Moves to the time t (all loops included) and applies the values there. ownCallbacks
        // fires this tween's callbacks, innerCallbacks those of a sequence's contents.
        internal void Goto(float t, bool ownCallbacks, bool innerCallbacks)
        {
            if (isKilled)
                return;
            float full = FullDuration;
            if (t > full)
                t = full;
            if (t < 0f)
                t = 0f;
            if (isComplete && t >= full)
                return;
            if (target is Object unityTarget && unityTarget == null)
            {
                // The target was destroyed: the tween dies with it.
                if (parent == null)
                    DoKill();
                return;
            }
            if (!isStarted)
            {
                isStarted = true;
                Startup();
                if (ownCallbacks)
                {
                    Fire(onStart);
                    Fire(onPlay);
                }
            }

            bool done = t >= full;
            int loop;
            float pos;
            if (done)
            {
                loop = System.Math.Max(Loops - 1, 0);
                pos = duration;
            }
            else if (duration <= 0f)
            {
                loop = 0;
                pos = 0f;
            }
            else
            {
                loop = (int)(t / duration);
                pos = t - loop * duration;
            }
            elapsed = t;
            position = pos;
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(loop, backwards ? duration - pos : pos, innerCallbacks);

            // A callback on the way may have killed the tween.
            if (ownCallbacks && !isKilled)
                Fire(onUpdate);
            if (isKilled)
                return;
            isComplete = done;
            if (done && ownCallbacks)
                Fire(onComplete);
        }

        // The eased fraction of the loop at pos.
        internal float EaseAt(float pos)
        {
            return duration <= 0f ? 1f : Easing.Evaluate(easeType, easeCurve, pos / duration);
        }

        // Back to the start, values included.
        internal virtual void Rewind()
        {
            elapsed = 0f;
            position = 0f;
            isComplete = false;
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (isKilled || Loops < 0)
                return;
            Goto(FullDuration, true, withCallbacks);
            if (!isKilled && isComplete && autoKill && parent == null)
                DoKill();
        }

        internal virtual void DoKill()
        {
            if (isKilled)
                return;
            isKilled = true;
            isPlaying = false;
            DOTween.Remove(this);
            Fire(onKill);
        }

        // Reads the start values, when the tween first starts.
        internal abstract void Startup();

        // Sets the values at pos (already reversed for a backwards loop) of the given loop.
        internal abstract void Apply(int loop, float pos, bool innerCallbacks);
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            easeType = Ease.OutQuad;
        }

        // Makes this a FROM tween: the target jumps to the end value now and tweens back.
        internal abstract void SetFrom();

        internal override void Rewind()
        {
            if (isStarted)
                Apply(0, 0f, false);
            base.Rewind();
        }
    }

    public sealed class Sequence : Tween
    {
        class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsertTime;
        float lastPos = -1f;
        int lastLoop = -1;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void InsertTween(float time, Tween tween)
        {
            if (tween == null)
                return;
            DOTween.Remove(tween);
            tween.parent = this;
            tween.isPlaying = false;
            Add(time, new Item { time = time, tween = tween });
            duration = System.Math.Max(duration, time + tween.FullDuration);
        }

        internal void AddCallback(float time, TweenCallback callback)
        {
            Add(time, new Item { time = time, callback = callback });
            duration = System.Math.Max(duration, time);
        }

        internal void AddCallbackFirst(TweenCallback callback)
        {
            items.Insert(0, new Item { time = 0f, callback = callback });
            lastInsertTime = 0f;
        }

        internal void AddInterval(float interval)
        {
            lastInsertTime = duration;
            duration += interval;
        }

        internal void AddIntervalFirst(float interval)
        {
            foreach (var item in items)
                item.time += interval;
            duration += interval;
            lastInsertTime = 0f;
        }

        internal float LastInsertTime { get { return lastInsertTime; } }

        // Keeps the items in time order; one at an equal time goes after those already there.
        void Add(float time, Item item)
        {
            int index = items.Count;
            while (index > 0 && items[index - 1].time > time)
                index--;
            items.Insert(index, item);
            lastInsertTime = time;
        }

        internal override void Startup()
        {
        }

        internal override void Apply(int loop, float pos, bool innerCallbacks)
        {
            if (loop != lastLoop)
            {
                if (lastLoop >= 0)
                {
                    // Finishes the loop that ended; a restarting loop then sends the contents back.
                    bool wasBackwards = loopType == LoopType.Yoyo && lastLoop % 2 == 1;
                    Run(wasBackwards ? 0f : duration, innerCallbacks);
                    if (loopType != LoopType.Yoyo)
                        RewindContents();
                }
                lastLoop = loop;
            }
            Run(EaseAt(pos) * duration, innerCallbacks);
        }

        // Moves the contents to the sequence time p, firing the callbacks passed on the way.
        void Run(float p, bool innerCallbacks)
        {
            bool forward = p >= lastPos;
            int count = items.Count;
            for (int n = 0; n < count && n < items.Count; n++)
            {
                var item = items[forward ? n : count - 1 - n];
                if (item.callback != null)
                {
                    bool passed = forward
                        ? item.time > lastPos && item.time <= p
                        : item.time >= p && item.time < lastPos;
                    if (passed && innerCallbacks)
                        Fire(item.callback);
                }
                else
                {
                    // A tween not reached yet, or already sent back to its start, is left alone.
                    float local = p - item.time;
                    if (local < 0f && (!item.tween.isStarted || item.tween.elapsed <= 0f))
                        continue;
                    item.tween.Goto(local, innerCallbacks, innerCallbacks);
                }
            }
            lastPos = p;
        }

        void RewindContents()
        {
            for (int n = items.Count - 1; n >= 0; n--)
            {
                if (items[n].tween != null)
                    items[n].tween.Rewind();
            }
            lastPos = -1f;
        }

        internal override void Rewind()
        {
            RewindContents();
            lastLoop = -1;
            base.Rewind();
        }

        internal override void DoKill()
        {
            if (isKilled)
                return;
            base.DoKill();
            foreach (var item in items)
            {
                if (item.tween != null)
                    item.tween.DoKill();
            }
        }
    }
}
