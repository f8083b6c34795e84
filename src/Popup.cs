/*
 * A serializable wrapper whose stored value is drawn as a popup; subclasses supply the choices and
 * convert implicitly to T.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Popup<T> : Popup
{
    /// <summary>
    /// Method names are passed as strings, so renaming GetOptions means updating this argument too.
    /// </summary>
    [Popup("GetOptions", "ConvertObjectToString")]
    [SerializeField] private T value;

    protected abstract IEnumerable<T> GetOptions();

    public Popup()
    {
    }

    public Popup(T value)
    {
        this.value = value;
    }

    /// <summary>
    /// Reading through a null wrapper throws NullReferenceException.
    /// </summary>
    public static implicit operator T(Popup<T> popup)
    {
        return popup.value;
    }
}

[Serializable]
public class Popup
{
}
