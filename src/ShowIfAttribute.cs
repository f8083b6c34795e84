/// <summary>
/// Attribute carrying the name of a method that decides whether to show.
/// </summary>
public class ShowIfAttribute : CustomAttribute
{
    public string ShowIfMethodName { get; private set; }

    public ShowIfAttribute(string showIfMethodName)
    {
        ShowIfMethodName = showIfMethodName;
    }
}
