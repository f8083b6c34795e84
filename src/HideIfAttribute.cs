/*
 * Attribute that carries the name of a method deciding whether to hide.
 */
using UnityEngine;

public class HideIfAttribute : CustomAttribute
{
    public string HideIfMethodName { get; private set; }

    public HideIfAttribute(string hideIfMethodName)
    {
        HideIfMethodName = hideIfMethodName;
    }
}
