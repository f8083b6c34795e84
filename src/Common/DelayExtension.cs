using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs an action later on a component's coroutines: after a number of frames, after some
/// seconds, or once a condition stops holding.
/// </summary>
public static class DelayExtension
{
    public static Coroutine Delay(this MonoBehaviour behaviour, int frames, Action action)
    {
        return behaviour.StartCoroutine(DelayFrames(frames, action));
    }

    public static Coroutine Delay(this MonoBehaviour behaviour, float seconds, Action action)
    {
        return behaviour.StartCoroutine(DelaySeconds(seconds, action));
    }

    public static Coroutine DelayWhile(this MonoBehaviour behaviour, Func<bool> condition, Action action)
    {
        return behaviour.StartCoroutine(AfterWhile(condition, action));
    }

    static IEnumerator DelayFrames(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
        action();
    }

    static IEnumerator DelaySeconds(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    static IEnumerator AfterWhile(Func<bool> condition, Action action)
    {
        while (condition())
        {
            yield return null;
        }
        action();
    }
}
