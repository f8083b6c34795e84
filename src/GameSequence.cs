using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a list of steps in order, pausing after any step that leaves blocks held and resuming when
/// the last block is released.
/// </summary>
public abstract class GameSequence
{
    public bool debug;
    private bool started;
    private bool finished;
    private IEnumerator sequence;
    private List<Func<Action>> steps = new List<Func<Action>>();
    private HashSet<object> blocks = new HashSet<object>();

    public event Action OnBegin;
    public event Action OnFinish;

    public GameSequence()
    {
        // Begin and Finish always bracket the steps, so OnBegin and OnFinish fire even with no
        // steps set.
        steps.Add(() => { return Begin; });
        steps.Add(() => { return Finish; });
    }

    /// <summary>
    /// Replaces every step; Begin and Finish are re-added around the new ones, so callers pass only
    /// their own steps.
    /// </summary>
    public void SetSteps(params Func<Action>[] steps)
    {
        this.steps.Clear();
        this.steps.Add(() => { return Begin; });
        this.steps.AddRange(steps);
        this.steps.Add(() => { return Finish; });
    }
    
    public void Start()
    {
        if(debug) Debug.Log("START " + GetType().Name);
        // A fresh iterator is created on each Start, so a restarted sequence runs from the first
        // step again.
        sequence = Sequence();
        Advance();
    }

    /// Nest another GameSequence
    public T Nest<T>(T sequence) where T:GameSequence
    {
        // Blocks this sequence until the nested one finishes; the nested sequence is keyed as its
        // own blocker, so nesting it twice still needs only one finish.
        sequence.OnFinish += Block(sequence); // wait for inner sequence
        return sequence;
    }

    /// Creates a new block unique from the given context or callback. Blocks prevent the sequence from advancing until every one is released.
    public Action Block(object blocker)
    {
        // Blocks are a set, so blocking twice on the same object needs only one release.
        blocks.Add(blocker);
        if(debug) Debug.Log(string.Format("BLOCK {0} on '{1}' ({2} blocks)", GetType().Name, blocker, blocks.Count));
        return Unblocker(blocker);
    }

    // Release the block held by the given blocker.
    public void Unblock(object blocker)
    {
        // Releasing an object that holds no block still advances when the set is empty.
        blocks.Remove(blocker);
        if(debug) Debug.Log(string.Format("UNBLOCK {0} on '{1}' ({2} blocks)", GetType().Name, blocker, blocks.Count));
        // Advances only when no blocks remain, so the last release resumes the sequence.
        if(blocks.Count == 0) Advance();
    }

    public Action Unblocker(object blocker)
    {
        return () => Unblock(blocker);
    }

    /// Moves the sequence on to its next step.
    public void Advance()
    {
        if(debug) Debug.Log("ADVANCE " + GetType().Name);
        // MoveNext runs steps until one leaves blocks held, or until the steps end.
        sequence.MoveNext();
    }

    /// Steps in the sequence definition.
    protected virtual IEnumerator Sequence()
    {
        foreach(var step in steps)
        {
            // Each step is a factory: it is called only when reached, then its action runs, and
            // the loop pauses only if blocks remain afterwards.
            if(Blocked(step()))
                yield return null;
        }
    }

    /// Begin convenience method that call OnBegin. This allows for consumer define begin logic.
    protected void Begin()
    {
        started = true;
        Blocked(OnBegin);
    }

    /// Pre-finish convenience method that calls OnFinish. This allows for consumer define post-finish logic.
    protected void Finish()
    {
        if(debug) Debug.Log("FINISH " + GetType().Name);
        finished = true;
        Blocked(OnFinish);
    }

    /// returns true when blocks exist. Calls the action first.
    protected bool Blocked(Action callback)
    {
        if (callback != null) callback();

        return blocks.Count > 0;
    }
    
    /// Used for coroutines
    public IEnumerator StartAndWait()
    {
        Start();
        // Waits on the finished flag, which is set before OnFinish runs, so the wait can end while
        // OnFinish blocks are still held.
        while(!finished)
        {
            yield return null;
        }
    }
}
