// Stand-in for NetSparkleUpdater.AppCastItem (not served here): one release listed in the app cast.
namespace NetSparkleUpdater;

public class AppCastItem
{
    public string Title { get; set; }

    public string Version { get; set; }

    public string ShortVersion { get; set; }

    public string ReleaseNotesLink { get; set; }

    public string ReleaseNotesSignature { get; set; }

    public string Description { get; set; }

    public string DownloadLink { get; set; }

    public string DownloadSignature { get; set; }

    public DateTime PublicationDate { get; set; }

    public bool IsCriticalUpdate { get; set; }

    public long UpdateSize { get; set; }

    public string OperatingSystem { get; set; }

    public string MIMEType { get; set; }
}
