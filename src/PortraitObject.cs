/*
 * Builds a portrait from at most one PortraitComponent per category. Adding a component reparents
 * it under this object and replaces any earlier one of the same category. Equality and hashing
 * compare component GameObject names category by category, so two portraits built from identically
 * named parts count as equal and produce the same key in a dictionary or set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PortraitObject : MonoBehaviour, IEquatable<PortraitObject>
{
    public enum ECategory
    {
        None = 0,
        Body = 1,
        Head = 2,
        Hair = 3,
        Eyes = 4,
        Eyebrows = 5,
        Lips = 6,
        FacialHair = 7,
        Glasses = 8,
    }

    public enum EGender
    {
        Male = 1,
        Female = 2,
    }

    private Dictionary<ECategory, PortraitComponent> portraitComponents = new Dictionary<ECategory, PortraitComponent>();

    public void AddComponent(PortraitComponent portraitComponent)
    {
        portraitComponent.transform.SetParent(transform);
        // The dictionary is keyed by category, so adding a second Hair part overwrites the first.
        portraitComponents[portraitComponent.Category] = portraitComponent;
    }

    public override bool Equals(object obj)
    {
        return obj is PortraitObject && Equals((PortraitObject)obj);
    }

    /// Two portraits are equal when every category holds components of the same name.
    public bool Equals(PortraitObject other)
    {
        // Every category is walked, None included. A category missing on both sides is skipped,
        // and one missing on only one side makes the portraits unequal.
        foreach (ECategory category in Enum.GetValues(typeof(ECategory)))
        {
            PortraitComponent mine;
            portraitComponents.TryGetValue(category, out mine);
            PortraitComponent theirs;
            other.portraitComponents.TryGetValue(category, out theirs);

            if (mine == null && theirs == null)
                continue;

            if (mine == null || theirs == null || mine.name != theirs.name)
                return false;
        }
        return true;
    }

    public override int GetHashCode()
    {
        int hash = 17;
        foreach (ECategory category in Enum.GetValues(typeof(ECategory)))
        {
            PortraitComponent component;
            if (portraitComponents.TryGetValue(category, out component))
                hash = hash * 23 + component.name.GetHashCode();
        }
        return hash;
    }
}
