// Stand-in for the NetSparkleUpdater.Events types (not served here): the arguments of the updater's events.
namespace NetSparkleUpdater.Events;

public class UpdateDetectedEventArgs : EventArgs
{
    public UpdateDetectedEventArgs(AppCastItem latestVersion)
    {
        LatestVersion = latestVersion;
    }

    /// <summary>
    /// The newest item of the app cast above the running version.
    /// </summary>
    public AppCastItem LatestVersion { get; }
}

/// <summary>
/// A download of the item to the given path started, finished, was cancelled or failed the signature check.
/// </summary>
public delegate void DownloadEventHandler(AppCastItem item, string path);

public delegate void DownloadErrorEventHandler(AppCastItem item, string path, Exception exception);
