/// <summary>
/// Names a member that supplies a message, with a severity from EType that defaults to Default when
/// omitted; EType lists Default, Info, Warning and Error.
/// </summary>
public class InfoAttribute : CustomAttribute
{
    public enum EType
    {
        Default,
        Info,
        Warning,
        Error
    }

    private const float infoBoxHeight = 22F;

    public string InfoMessageMemberName { get; private set; }
    public EType InfoType { get; private set; }

    public InfoAttribute(string infoMessageMemberName, EType infoType = EType.Default)
    {
        InfoMessageMemberName = infoMessageMemberName;
        InfoType = infoType;
    }
}
