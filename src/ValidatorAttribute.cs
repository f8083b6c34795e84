/// <summary>
/// Attribute carrying the name of a validation method to call.
/// </summary>
public class ValidatorAttribute : CustomAttribute
{
    public string MethodName { get; private set; }

    public ValidatorAttribute(string methodName)
    {
        MethodName = methodName;
    }
}
