// Stand-in for NetSparkleUpdater.SparkleUpdater (not served here): reads the app cast (a Sparkle
// RSS feed) over HTTP, reports the newest release above the running version, downloads its
// installer, checks the download's Ed25519 signature and starts the installer.
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

public class SparkleUpdater
{
    private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private static readonly HttpClient HttpClient = new();

    private readonly string _appCastUrl;
    private readonly ISignatureVerifier _signatureVerifier;

    public SparkleUpdater(string appCastUrl, ISignatureVerifier signatureVerifier)
    {
        _appCastUrl = appCastUrl;
        _signatureVerifier = signatureVerifier;
    }

    public event EventHandler<UpdateDetectedEventArgs> UpdateDetected;
    public event DownloadEventHandler DownloadStarted;
    public event DownloadEventHandler DownloadFinished;
    public event DownloadEventHandler DownloadCanceled;
    public event DownloadEventHandler DownloadedFileIsCorrupt;
    public event DownloadErrorEventHandler DownloadHadError;

    /// <summary>
    /// Raised after the installer was started: the app closes so the installer can replace it.
    /// </summary>
    public event Action CloseApplication;

    public ILogger LogWriter { get; set; }

    /// <summary>
    /// Starts the app again once the installer has finished.
    /// </summary>
    public bool RelaunchAfterUpdate { get; set; }

    /// <summary>
    /// Added to the installer's command line.
    /// </summary>
    public string CustomInstallerArguments { get; set; }

    /// <summary>
    /// Reads the app cast and raises UpdateDetected for its newest item above the running
    /// version; nothing is shown to the user. Returns that item, or null.
    /// </summary>
    public async Task<AppCastItem> CheckForUpdatesQuietly()
    {
        try
        {
            var appCast = await HttpClient.GetStringAsync(_appCastUrl);
            var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
            var latest = ParseAppCast(appCast)
                .Where(x => Version.TryParse(x.Version, out var version) && version > currentVersion)
                .OrderByDescending(x => Version.Parse(x.Version))
                .FirstOrDefault();

            if (latest == null)
            {
                LogWriter?.PrintMessage("No update above version {0} in the app cast", currentVersion);
                return null;
            }

            LogWriter?.PrintMessage("Update {0} found in the app cast", latest.Version);
            UpdateDetected?.Invoke(this, new UpdateDetectedEventArgs(latest));
            return latest;
        }
        catch (Exception ex)
        {
            LogWriter?.PrintMessage("Reading the app cast failed: {0}", ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Downloads the item's installer; a download whose signature does not verify is deleted and
    /// reported as corrupt.
    /// </summary>
    public async Task InitAndBeginDownload(AppCastItem item)
    {
        var path = GetDownloadPath(item);
        DownloadStarted?.Invoke(item, path);

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var response = await HttpClient.GetAsync(item.DownloadLink, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            await using (var file = File.Create(path))
            {
                await response.Content.CopyToAsync(file);
            }
        }
        catch (OperationCanceledException)
        {
            LogWriter?.PrintMessage("Download of {0} was cancelled", item.Version);
            DownloadCanceled?.Invoke(item, path);
            return;
        }
        catch (Exception ex)
        {
            LogWriter?.PrintMessage("Download of {0} failed: {1}", item.Version, ex.Message);
            DownloadHadError?.Invoke(item, path, ex);
            return;
        }

        if (!_signatureVerifier.VerifySignature(item.DownloadSignature, await File.ReadAllBytesAsync(path)))
        {
            LogWriter?.PrintMessage("Download of {0} is not verified by its signature and was deleted", item.Version);
            File.Delete(path);
            DownloadedFileIsCorrupt?.Invoke(item, path);
            return;
        }

        LogWriter?.PrintMessage("Download of {0} finished: {1}", item.Version, path);
        DownloadFinished?.Invoke(item, path);
    }

    /// <summary>
    /// Starts the installer downloaded for the item, then raises CloseApplication.
    /// </summary>
    public void InstallUpdate(AppCastItem item)
    {
        var path = GetDownloadPath(item);
        if (!File.Exists(path))
        {
            LogWriter?.PrintMessage("No downloaded installer for {0} at {1}", item.Version, path);
            return;
        }

        var installer = path.EndsWith(".msi", StringComparison.OrdinalIgnoreCase)
            ? $"msiexec /i \"{path}\""
            : $"\"{path}\"";

        // The script waits a moment for the app to close, runs the installer to its end and
        // starts the app again if asked.
        var script = new List<string>
        {
            "@echo off",
            "timeout /t 3 /nobreak > nul",
            $"start \"\" /wait {installer} {CustomInstallerArguments}"
        };
        if (RelaunchAfterUpdate && Environment.ProcessPath != null)
        {
            script.Add($"start \"\" \"{Environment.ProcessPath}\"");
        }

        var scriptPath = Path.Combine(Path.GetDirectoryName(path), "install.cmd");
        File.WriteAllLines(scriptPath, script);

        LogWriter?.PrintMessage("Starting the installer for {0}", item.Version);
        Process.Start(new ProcessStartInfo("cmd.exe", $"/c \"{scriptPath}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true
        });

        CloseApplication?.Invoke();
    }

    /// <summary>
    /// Each version downloads to its own folder under the temp folder, so a later InstallUpdate
    /// finds it from the item alone.
    /// </summary>
    private static string GetDownloadPath(AppCastItem item)
    {
        var fileName = Path.GetFileName(new Uri(item.DownloadLink).LocalPath);
        return Path.Combine(Path.GetTempPath(), "NetSparkleUpdater", item.Version ?? "unknown", fileName);
    }

    /// <summary>
    /// The items of a Sparkle RSS app cast: each &lt;item&gt; with its &lt;enclosure&gt;.
    /// </summary>
    internal static List<AppCastItem> ParseAppCast(string appCast)
    {
        var items = new List<AppCastItem>();

        foreach (var element in XDocument.Parse(appCast).Descendants("item"))
        {
            var enclosure = element.Element("enclosure");
            if (enclosure == null)
            {
                continue;
            }

            var releaseNotes = element.Element(SparkleNamespace + "releaseNotesLink");
            var critical = (string)enclosure.Attribute(SparkleNamespace + "criticalUpdate");

            items.Add(new AppCastItem
            {
                Title = (string)element.Element("title"),
                Description = (string)element.Element("description"),
                PublicationDate = DateTime.TryParse((string)element.Element("pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : DateTime.MinValue,
                ReleaseNotesLink = releaseNotes?.Value.Trim(),
                ReleaseNotesSignature = (string)releaseNotes?.Attribute(SparkleNamespace + "signature"),
                IsCriticalUpdate = element.Element(SparkleNamespace + "criticalUpdate") != null || string.Equals(critical, "true", StringComparison.OrdinalIgnoreCase),
                DownloadLink = (string)enclosure.Attribute("url"),
                DownloadSignature = (string)enclosure.Attribute(SparkleNamespace + "signature"),
                Version = (string)enclosure.Attribute(SparkleNamespace + "version") ?? (string)element.Element(SparkleNamespace + "version"),
                ShortVersion = (string)enclosure.Attribute(SparkleNamespace + "shortVersionString"),
                OperatingSystem = (string)enclosure.Attribute(SparkleNamespace + "os"),
                MIMEType = (string)enclosure.Attribute("type"),
                UpdateSize = long.TryParse((string)enclosure.Attribute("length"), out var size) ? size : 0
            });
        }

        return items;
    }
}
