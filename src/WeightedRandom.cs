/*
 * Picks items at random in proportion to their weights. Add keeps a running total and stores each
 * item with the cumulative sum so far. GetRandom draws a value between zero and that total and
 * returns the first item whose sum reaches it.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeightedRandom<T>
{
    private readonly struct Entry
    {
        public readonly T item;
        public readonly float weight;

        public Entry(T item, float weight)
        {
            this.item = item;
            this.weight = weight;
        }
    }

    private readonly List<Entry> entries = new List<Entry>();
    private float accumulatedWeight;

    public void Add(T item, float weight)
    {
        // Stored weights are cumulative, e.g. A 1 then B 3 stores 1 and 4.
        accumulatedWeight += weight;
        entries.Add(new Entry(item, accumulatedWeight));
    }

    public T GetRandom()
    {
        // With bounds 1 and 4, a draw of 2.5 skips A and selects B.
        var randomWeight = Random.Range(0, accumulatedWeight);

        foreach (var entry in entries)
        {
            if (entry.weight >= randomWeight)
            {
                return entry.item;
            }
        }

        // Reached when nothing was added.
        return default(T);
    }
}
