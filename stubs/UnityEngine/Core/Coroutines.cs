// Stand-in for the Unity engine (UnityEngine): coroutines and the instructions they yield.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // Time.realtimeSinceStartup here advances by the fixed frame step in Time.Advance,
                // so this waits a number of simulated frames rather than wall-clock seconds as in
                // Unity.
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal Action onActivate;

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Stored only; nothing here reads it, while Unity uses it to order pending operations.
        /// </summary>
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        // Runs by the frame loop: finishes the operation once activation is allowed.
        internal bool Tick()
        {
            // A held operation reports 0.9 as in Unity, but otherwise it completes on its first
            // Tick, with no frames spent loading and no progress between 0 and 0.9.
            if (!allowSceneActivation) { progress = 0.9f; return false; }
            Finish();
            return true;
        }

        internal void Finish()
        {
            if (isDone) return;
            onActivate?.Invoke();
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float waitUntil;
        int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        // Waits on an operation that has finished: Unity resumes it as the operation completes.
        internal bool waitsForFinishedOperation { get { return waitingOn is AsyncOperation op && op.isDone; } }

        // Whether the coroutine may go on now (in the coroutine phase or at the end of the frame).
        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return false; }
            if (endOfFrame) return waitingOn is WaitForEndOfFrame;
            if (waitingOn is WaitForEndOfFrame || lastFrame == Time.frameCount) return false;
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= waitUntil;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        internal void Advance()
        {
            lastFrame = Time.frameCount;
            waitingOn = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting) continue;
                    waitingOn = cy;
                    return;
                }
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (y is Coroutine c && c.done) continue;
                if (y is AsyncOperation op && op.isDone) continue;
                if (y is WaitForSeconds ws) waitUntil = Time.time + ws.seconds;
                waitingOn = y;
                return;
            }
        }
    }
}
