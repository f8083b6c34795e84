using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cell on a grid. Equal cells compare and hash equal, so cells can key dictionaries and sets.
/// </summary>
[Serializable]
public struct IntVector2 : IEquatable<IntVector2>
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static IntVector2 zero => new IntVector2(0, 0);

    public int sqrMagnitude => x * x + y * y;

    /// <summary>
    /// The four cells sharing an edge with this one: right, up, left, down.
    /// </summary>
    public IEnumerable<IntVector2> adjacent4
    {
        get
        {
            yield return new IntVector2(x + 1, y);
            yield return new IntVector2(x, y + 1);
            yield return new IntVector2(x - 1, y);
            yield return new IntVector2(x, y - 1);
        }
    }

    public static float Distance(IntVector2 a, IntVector2 b)
    {
        int dx = a.x - b.x;
        int dy = a.y - b.y;
        return Mathf.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Path-finding estimate between two cells: the number of edge steps (Manhattan distance).
    /// </summary>
    public static float Heuristic(IntVector2 a, IntVector2 b)
    {
        return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b) => new IntVector2(a.x + b.x, a.y + b.y);
    public static IntVector2 operator -(IntVector2 a, IntVector2 b) => new IntVector2(a.x - b.x, a.y - b.y);
    public static IntVector2 operator -(IntVector2 a) => new IntVector2(-a.x, -a.y);
    public static IntVector2 operator *(IntVector2 a, int s) => new IntVector2(a.x * s, a.y * s);
    public static explicit operator Vector2(IntVector2 v) => new Vector2(v.x, v.y);
    public static bool operator ==(IntVector2 a, IntVector2 b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(IntVector2 a, IntVector2 b) => !(a == b);

    public bool Equals(IntVector2 other) => this == other;
    public override bool Equals(object obj) => obj is IntVector2 other && this == other;
    public override int GetHashCode() => (x * 397) ^ y;
    public override string ToString() => $"({x}, {y})";
}

public static class IntVector2Extensions
{
    /// <summary>
    /// The mean cell, each axis rounded down; no cells give zero.
    /// </summary>
    public static IntVector2 Average(this IEnumerable<IntVector2> cells)
    {
        int count = 0;
        long x = 0;
        long y = 0;
        foreach (IntVector2 cell in cells)
        {
            x += cell.x;
            y += cell.y;
            count++;
        }
        if (count == 0)
        {
            return IntVector2.zero;
        }
        return new IntVector2((int)Math.Floor((double)x / count), (int)Math.Floor((double)y / count));
    }
}
