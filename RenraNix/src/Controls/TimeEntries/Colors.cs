namespace RenraNix.Controls.TimeEntries;

/// <summary>
/// Keys of the theme brushes the time entry rows use. Declared in this namespace only, so other
/// controls still get System.Windows.Media.Colors.
/// </summary>
public static class Colors
{
    public const string TimeEntryListItemBackgroundColor = nameof(TimeEntryListItemBackgroundColor);
    public const string TimeEntryListItemHoverBackgroundColor = nameof(TimeEntryListItemHoverBackgroundColor);
}
