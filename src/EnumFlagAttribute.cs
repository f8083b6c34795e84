/// <summary>
/// Marks an enum field, optionally naming a member that filters its values; omitting the name
/// leaves it null.
/// </summary>
public class EnumFlagAttribute : CustomAttribute
{
    public string FilteredEnumValuesMemberName { get; private set; }

    public EnumFlagAttribute(string filteredEnumValuesMemberName = null)
    {
        FilteredEnumValuesMemberName = filteredEnumValuesMemberName;
    }
}
