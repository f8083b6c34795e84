/// <summary>
/// Configures a popup by naming the method that lists the options and an optional converter to
/// strings, plus flags for a None entry and multi-select; both flags default to false, the
/// converter name to null, and None holds that entry's text.
/// </summary>
public class PopupAttribute : CustomAttribute
{
    public const string None = "None";

    public string GetOptionsMethodName { get; private set; }
    public string ConvertObjectToStringMethodName { get; private set; }
    public bool IncludeNone { get; private set; }
    public bool MultiSelect { get; private set; }

    public PopupAttribute(
        string getOptionsMethodName,
        string convertObjectToStringMethodName = null,
        bool includeNone = false,
        bool multiSelect = false)
    {
        GetOptionsMethodName = getOptionsMethodName;
        ConvertObjectToStringMethodName = convertObjectToStringMethodName;
        IncludeNone = includeNone;
        MultiSelect = multiSelect;
    }
}
