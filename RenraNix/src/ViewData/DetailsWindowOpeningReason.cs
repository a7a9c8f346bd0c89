namespace RenraNix.ViewData;

/// <summary>
/// Why the details window was opened: it decides what the window shows and what it saves.
/// </summary>
public enum DetailsWindowOpeningReason
{
    ADD_NEW_ENTRY,
    EDIT_EXISTING_ENTRY,
    EDIT_RUNNING_ENTRY,
    /// <summary>
    /// Adding entries from auto tracker items.
    /// </summary>
    AT_ADD,
    /// <summary>
    /// Merging auto tracker items into one entry.
    /// </summary>
    AT_MERGE,
    AT_START
}
