/*
 * Carries why a snackbar closed and, when it was replaced, the data of its replacement.
 * NewSnackbarData is null for dismissals and timeouts.
 */
using Haley.Utils;

namespace RenraNix.Controls.Snackbar;

public class SnackbarResultData
{
    public SnackbarClosedReason ClosedReason { get; set; }
    public SnackbarData NewSnackbarData { get; set; }

    public SnackbarResultData(SnackbarClosedReason closedReason, SnackbarData newSnackbarData = null)
    {
        ClosedReason = closedReason;
        NewSnackbarData = newSnackbarData;
    }

    public override string ToString()
    {
        return $"Closed reason {ClosedReason}. New snackbar message {NewSnackbarData?.Message}";
    }
}
