using System;

public static class StringExtensions
{
    /// <summary>
    /// The enum value of that name, whatever its case; an unknown name throws.
    /// </summary>
    public static T ToEnum<T>(this string text) where T : struct
    {
        return (T)Enum.Parse(typeof(T), text.Trim(), true);
    }

    public static string ReplaceFirst(this string text, string search, string replacement)
    {
        int index = text.IndexOf(search, StringComparison.Ordinal);
        return index < 0 ? text : text.Substring(0, index) + replacement + text.Substring(index + search.Length);
    }
}
