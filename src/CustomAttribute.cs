/*
 * Abstract base type that the custom property attributes below derive from.
 */
using UnityEngine;

public abstract class CustomAttribute : PropertyAttribute
{
    protected CustomAttribute()
    {
    }
}
