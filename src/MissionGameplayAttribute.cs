using UnityEngine;

/// <summary>
/// Marks a mission gameplay object type, optionally associated with a spreadsheet.
/// </summary>
public class MissionGameplayAttribute : ObjectEditorWindowItemAttribute
{
    /// <summary>
    /// Spreadsheet tied to this mission gameplay type; null when no spreadsheet is associated.
    /// </summary>
    public string SpreadsheetName { get; private set; }
    
    public bool ValidateFields { get; private set; }
    public int Order { get; private set; }
    public MissionGameplayAttribute(string spreadsheetName = null, bool validateFields = false, string name = null, int priority = 0, int order = 0) : base(name, priority)
    {
        SpreadsheetName = spreadsheetName;
        ValidateFields = validateFields;
        Order = order;
    }
}
