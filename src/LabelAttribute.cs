/// <summary>
/// Stores a label string with an EType saying how it is used (Default, MemberObject or
/// MemberIndex), defaulting to Default.
/// </summary>
public class LabelAttribute : CustomAttribute
{
    public enum EType
    {
        Default,
        MemberObject,
        MemberIndex
    }

    public string LabelName { get; private set; }
    public EType LabelType { get; private set; }

    public LabelAttribute(string labelName, EType labelType = EType.Default)
    {
        LabelName = labelName;
        LabelType = labelType;
    }
}
