/// <summary>
/// What made a save. Its name is the first part of the save's file name, e.g. "Autosave-...".
/// </summary>
public enum SaveType
{
    Empty,
    New,
    Normal,
    Autosave,
    Quicksave,
    Internal,
    AI,
}
