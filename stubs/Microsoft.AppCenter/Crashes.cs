// Stand-in for Microsoft.AppCenter.Crashes (not served here): no crash report is made or sent,
// so the filter the app sets is kept but never asked.
namespace Microsoft.AppCenter.Crashes;

public delegate bool ShouldProcessErrorReportCallback(ErrorReport report);

public static class Crashes
{
    public static ShouldProcessErrorReportCallback ShouldProcessErrorReport { get; set; }
}

public class ErrorReport
{
    public string Id { get; set; }

    public string StackTrace { get; set; }
}
