// Stand-in for Microsoft.AppCenter.Analytics (not served here): events are dropped, nothing is sent.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
    public static void EnableManualSessionTracker()
    {
    }

    public static void StartSession()
    {
    }

    public static void TrackEvent(string name)
    {
    }
}
