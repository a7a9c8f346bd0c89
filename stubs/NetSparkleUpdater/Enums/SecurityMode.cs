// Stand-in for NetSparkleUpdater.Enums.SecurityMode (not served here): what the signature checker checks.
namespace NetSparkleUpdater.Enums;

public enum SecurityMode
{
    /// <summary>
    /// Downloaded installers must carry a valid signature; the app cast itself is not checked.
    /// </summary>
    OnlyVerifySoftwareDownloads
}
