using System;

/// <summary>
/// Marks an inspector reference that may be left empty.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class OptionalAttribute : Attribute
{
}
