namespace RenraNix.Controls.CustomFields;

/// <summary>
/// Custom field types whose name a control reports as its Type.
/// </summary>
public enum CustomFieldType
{
    CHECKBOX,
    LINK,
    MULTI_SELECT
}
