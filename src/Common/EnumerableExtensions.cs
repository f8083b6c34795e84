using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public static class EnumerableExtensions
{
    /// <summary>
    /// Coroutine form of ToArray: the items are gathered over as many frames as needed, spending
    /// at most about maxFrameSeconds per frame, and the array is handed to onComplete at the end.
    /// </summary>
    public static IEnumerator ToArrayCO<T>(this IEnumerable<T> source, Action<T[]> onComplete, float maxFrameSeconds = 0.01f)
    {
        var items = new List<T>();
        Stopwatch frame = Stopwatch.StartNew();
        foreach (T item in source)
        {
            items.Add(item);
            if (frame.Elapsed.TotalSeconds >= maxFrameSeconds)
            {
                yield return null;
                frame.Restart();
            }
        }
        onComplete(items.ToArray());
    }

    /// <summary>
    /// A random item, drawn with the game's random state; throws when there are none.
    /// </summary>
    public static T RandomElement<T>(this IEnumerable<T> source)
    {
        IList<T> items = source as IList<T> ?? source.ToList();
        if (items.Count == 0)
        {
            throw new InvalidOperationException("RandomElement of an empty sequence");
        }
        return items[UnityEngine.Random.Range(0, items.Count)];
    }

    public static T RandomElementOrDefault<T>(this IEnumerable<T> source)
    {
        IList<T> items = source as IList<T> ?? source.ToList();
        return items.Count == 0 ? default(T) : items[UnityEngine.Random.Range(0, items.Count)];
    }

    /// <summary>
    /// The item at index, counting round again past the end, e.g. index 5 of 3 items is item 2.
    /// </summary>
    public static T ElementAtCycled<T>(this IEnumerable<T> source, int index)
    {
        IList<T> items = source as IList<T> ?? source.ToList();
        int count = items.Count;
        return items[((index % count) + count) % count];
    }

    /// <summary>
    /// Adds the item when member is true, removes it otherwise.
    /// </summary>
    public static void SetMembership<T>(this HashSet<T> set, T item, bool member)
    {
        if (member)
        {
            set.Add(item);
        }
        else
        {
            set.Remove(item);
        }
    }

    /// <summary>
    /// The items on one line, e.g. "1, 2, 3".
    /// </summary>
    public static string ToLine<T>(this IEnumerable<T> source)
    {
        return string.Join(", ", source);
    }

    public static string ToJoined<T>(this IEnumerable<T> source, string separator = ", ")
    {
        return string.Join(separator, source);
    }

    /// <summary>
    /// A single text is already joined; it is returned as it is rather than split into letters.
    /// </summary>
    public static string ToJoined(this string text)
    {
        return text;
    }

    /// <summary>
    /// One item per line, each after the prefix.
    /// </summary>
    public static string ToLines<T>(this IEnumerable<T> source, string prefix = "")
    {
        return string.Join("\n", source.Select(item => prefix + item));
    }
}
