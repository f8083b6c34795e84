/*
 * Attribute for methods and fields with an optional name and priority; each member may carry it
 * once, and subclasses inherit it.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
public class ObjectEditorWindowItemAttribute : Attribute
{
    public string Name { get; private set; }
    public int Priority { get; private set; }

    /// <summary>
    /// Leaves Name null and Priority at zero.
    /// </summary>
    public ObjectEditorWindowItemAttribute()
    {
    }

    public ObjectEditorWindowItemAttribute(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Name stays null when only a priority is given.
    /// </summary>
    public ObjectEditorWindowItemAttribute(int priority)
    {
        Priority = priority;
    }

    public ObjectEditorWindowItemAttribute(string name, int priority)
    {
        Name = name;
        Priority = priority;
    }
}
