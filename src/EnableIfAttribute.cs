/// <summary>
/// Holds either a fixed enabled flag or the name of a method that decides it; whichever constructor
/// is unused leaves its property null.
/// </summary>
public class EnableIfAttribute : CustomAttribute
{
    public bool? IsEnabled { get; private set; }
    public string EnableIfMethodName { get; private set; }

    public EnableIfAttribute(string isEnabledMethodName)
    {
        EnableIfMethodName = isEnabledMethodName;
    }

    public EnableIfAttribute(bool isEnabled)
    {
        IsEnabled = isEnabled;
    }
}
