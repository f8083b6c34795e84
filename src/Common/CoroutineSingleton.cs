using System.Collections;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/// <summary>
/// Runs coroutines for code that is not itself a component (AI controllers, delayed saves),
/// on one object kept across scene loads.
/// </summary>
public class CoroutineSingleton : MonoBehaviourSingleton<CoroutineSingleton>
{
    public override void Awake()
    {
        base.Awake();
        if (this == instance)
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    public static Coroutine Start(IEnumerator routine)
    {
        return instance.StartCoroutine(routine);
    }

    public static void Stop(Coroutine coroutine)
    {
        if (coroutine != null)
        {
            instance.StopCoroutine(coroutine);
        }
    }

    /// <summary>
    /// Runs the routine and, when it ends, adds a row with its name and duration to text, e.g.
    /// "Game Data           \t1.25  s".
    /// </summary>
    public static Coroutine RunAndTime(IEnumerator routine, string name, StringBuilder text)
    {
        return instance.StartCoroutine(Timed(routine, name, text));
    }

    static IEnumerator Timed(IEnumerator routine, string name, StringBuilder text)
    {
        Stopwatch timer = Stopwatch.StartNew();
        yield return instance.StartCoroutine(routine);
        timer.Stop();
        text.AppendFormat("{0,-20}\t{1,-6:0.00}s\n", name, timer.Elapsed.TotalSeconds);
    }
}
