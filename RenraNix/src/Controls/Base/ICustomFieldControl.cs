namespace RenraNix.Controls.Base;

/// <summary>
/// A control that edits one custom field of a time entry.
/// </summary>
public interface ICustomFieldControl
{
    /// <summary>
    /// The value as text in the form the server takes for the field's type.
    /// </summary>
    string Content { get; }
    bool FieldVisible { get; }
    string Id { get; }
    bool IsValid { get; }
    /// <summary>
    /// The custom field type the control edits, e.g. "TXT", "NUMBER" or "CHECKBOX".
    /// </summary>
    string Type { get; }
}
