/// <summary>
/// Holds either a fixed disabled flag or the name of a method that decides it; whichever
/// constructor is unused leaves its property null.
/// </summary>
public class DisabledIfAttribute : CustomAttribute
{
    public bool? IsDisabled { get; private set; }
    public string DisabledIfMethodName { get; private set; }

    public DisabledIfAttribute(string isDisabledMethodName)
    {
        DisabledIfMethodName = isDisabledMethodName;
    }

    public DisabledIfAttribute(bool isDisabled)
    {
        IsDisabled = isDisabled;
    }
}
