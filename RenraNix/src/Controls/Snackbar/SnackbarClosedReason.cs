namespace RenraNix.Controls.Snackbar;

/// <summary>
/// How a snackbar went away.
/// </summary>
public enum SnackbarClosedReason
{
    Dismissed,
    SnackbarReplaced,
    TimedOut
}
