using UnityEngine;

/// <summary>
/// This attribute allows a spreadsheet to be associated with each object that can be used to easily mass-update values.
/// </summary>
public class SpacepediaDataAttribute : ObjectEditorWindowItemAttribute
{
    /// <summary>
    /// Spreadsheet used to mass-update values; null when none is associated.
    /// </summary>
    public string SpreadsheetName { get; private set; }
    public SpacepediaDataAttribute(string spreadsheetname=null, string name = null, int priority = 0) : base(name, priority)
    {
        SpreadsheetName = spreadsheetname;
    }
}
