/*
 * Keeps the application updated through NetSparkle. A timer quietly asks the appcast for new
 * versions. A detected version whose download link answers a HEAD request with 200 is downloaded
 * in the background, and each finished download is stored as a record with its local path and
 * release notes. A second timer grades the stored pending update by age into regular, warning or
 * critical and publishes each change through PendingUpdateStatusChanged; a shared downloading
 * flag, flipped by the updater's download events, overrides that grade while a download runs.
 * InstallUpdate hands the stored installer to NetSparkle, and Init must run at startup to
 * recognise a completed update and start both timers.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.EFRepositories;
using RenraNix.Controls;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View.Modals;
using Microsoft.AppCenter.Analytics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.SignatureVerifiers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RenraNix.Handlers {
    public class AppUpdateHandler : IAppUpdateHandler
    {
        #region TESTING FLAGS

        /// <summary>
        /// When true, check intervals come from a JSON file in the app data directory instead of
        /// the day-based constants, with 60 and 30 seconds as fallbacks.
        /// </summary>
        public static bool APP_UPDATE_USE_TEST_ENVIRONMENT = false;
        private const int DEFAULT_TEST_UPDATE_CHECK_SECONDS = 60;
        private const int DEFAULT_TEST_PENDING_STATUS_CHECK_SECONDS = 30;

        #endregion

        #region CONSTANTS

        /// <summary>
        /// Wraps the combined release notes; {0} receives the div built by CreateReleaseNotesHtml.
        /// </summary>
        private const string RELEASE_NOTES_HTML_TEMPLATE = @"
        <!DOCTYPE html>
        <html>
        <head>
            <meta http-equiv='Content-Type' content='text/html;charset=UTF-8'/>
        </head>
        <body style=""font-family:Segoe UI;"">
            {0}
        </body>
        </html>";
        /// <summary>
        /// 5 days is 432,000 seconds, or 432,000,000 ms once Init multiplies by 1000, well inside
        /// int range; 1 day gives 86,400,000 ms.
        /// </summary>
        private const int UPDATE_CHECK_INTERVAL_DAYS = 5;
        private const int PENDING_STATUS_CHECK_INTERVAL_DAYS = 1;

        #endregion

        #region PULBIC PROPERTIES

        public string CurrentAppVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

        public PendingUpdateStatus CurrentPendingUpdateStatus {
            get => _currentPendingUpdateStatus;
            private set {
                // The event is raised only on an actual change, on whichever thread sets the
                // value, which is often a timer thread.
                if (value == _currentPendingUpdateStatus) {
                    return;
                }
                _currentPendingUpdateStatus = value;
                PendingUpdateStatusChanged?.Invoke(_currentPendingUpdateStatus);
            }
        }

        public string TempConfigFilePath => Path.Combine(ApplicationFilesPaths.AppDataCakeDirectory, "AppUpdateConfig.txt");

        #endregion

        private readonly IAppUpdateRepositoryEF _appUpdateRepository;
        private readonly ISettingsHandler _settingsHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly HttpClient _httpClient;
        private readonly SparkleUpdater _sparkleUpdater;
        private PendingUpdateStatus _currentPendingUpdateStatus;
        /// <summary>
        /// Written by the download event handlers and read by the detection and status paths; while
        /// true it takes precedence over any stored state.
        /// </summary>
        private bool _downloadingInProgress;
        private Timer _newAppVersionCheckTimer;
        private Timer _pendingUpdateStatusCheckTimer;

        public event Action<PendingUpdateStatus> PendingUpdateStatusChanged;

        public AppUpdateHandler(string appCastUrl, IAppUpdateRepositoryEF appUpdateRepository, ISettingsHandler settingsHandler, HttpClient httpClient, IDispatcherWrapper dispatcherWrapper) {
            _httpClient = httpClient;
            _settingsHandler = settingsHandler;
            _dispatcherWrapper = dispatcherWrapper;

            // Seeds the test config file with the default intervals only when it is missing, so
            // edited values survive restarts.
            if (APP_UPDATE_USE_TEST_ENVIRONMENT && !File.Exists(TempConfigFilePath)) {
                File.WriteAllText(TempConfigFilePath, JsonConvert.SerializeObject(new AppUpdateConfig {
                    NewUpdateCheckIntervalSeconds = DEFAULT_TEST_UPDATE_CHECK_SECONDS,
                    PendingUpdateStatusCheckIntervalSeconds = DEFAULT_TEST_PENDING_STATUS_CHECK_SECONDS
                }));
            }

            _appUpdateRepository = appUpdateRepository;
            // The Ed25519 checker verifies only downloaded installers, against the public key file
            // named here. After installing, NetSparkle relaunches the application.
            _sparkleUpdater = new SparkleUpdater(appCastUrl, new Ed25519Checker(SecurityMode.OnlyVerifySoftwareDownloads, null, "NetSparkle_Ed25519.pub")) {
                LogWriter = new AppUpdateLogger(),
                RelaunchAfterUpdate = true,
                CustomInstallerArguments = "/qb-! /norestart REBOOT=ReallySuppress"//REBOOT = ReallySuppress is for preventing TimeTracker app shutdown/exit after update in some machines
            };
            // Detection, completion and the close request get dedicated handlers. The remaining
            // download events below only flip the downloading flag, and every flip re-evaluates
            // the pending status.
            _sparkleUpdater.UpdateDetected += AppUpdateDetected;
            _sparkleUpdater.DownloadFinished += DownloadFinished;
            _sparkleUpdater.CloseApplication += SparkleUpdater_CloseApplication;

            _sparkleUpdater.DownloadCanceled += (AppCastItem item, string path) => {
                SetDownloadingInProgress(false);
            };
            _sparkleUpdater.DownloadedFileIsCorrupt += (AppCastItem item, string path) => {
                SetDownloadingInProgress(false);
            };
            _sparkleUpdater.DownloadHadError += (AppCastItem item, string path, Exception exception) => {
                SetDownloadingInProgress(false);
            };
            _sparkleUpdater.DownloadStarted += (AppCastItem item, string path) => {
                SetDownloadingInProgress(true);
            };
        }

        public void Init() {
            try {
                // Records come ordered by version, and the first one is treated as the newest
                // downloaded update.
                var dbLatestAppUpdates = _appUpdateRepository.GetAllOrderedByVersion();
                var latestVersion = dbLatestAppUpdates.FirstOrDefault();

                // Records are kept until the running version equals the newest stored one, which
                // means that update has been installed. Otherwise they still describe a pending
                // update, and nothing is shown.
                if (latestVersion == null || !CurrentAppVersion.Equals(latestVersion.Version, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }

                // Cleared before the notes are shown, so the notes appear only on the first start
                // after the update.
                _appUpdateRepository.DeleteAll();

                // Release notes appear only if at least one installed record was marked critical,
                // and CreateReleaseNotesHtml includes only those critical entries.
                var hasCriticalUpdates = dbLatestAppUpdates.Any(x => x.IsCriticalUpdate);
                if (!hasCriticalUpdates) {
                    return;
                }

                var releaseNotes = CreateReleaseNotesHtml(dbLatestAppUpdates, RELEASE_NOTES_HTML_TEMPLATE);

                // Posted to the UI thread without being awaited. The modal opens 1.5 seconds
                // later, owned by the time tracker window, and the installed version is logged and
                // tracked just before it opens.
                _dispatcherWrapper.InvokeAsync(Application.Current, async () => {
                    await Task.Delay(1500);

                    string message = $"[AppUpdate] App successfully updated to the version {latestVersion?.Version}";
                    Analytics.TrackEvent(message);
                    GarlelioLogger.AddInfo(message);

                    ReleaseNotesModal releaseNotesModal = new ReleaseNotesModal(latestVersion, releaseNotes);
                    releaseNotesModal.Owner = GarlelioWindow.TimeTrackerWindow;
                    releaseNotesModal.ShowDialog();
                });
            }
            catch (Exception ex) {
                GarlelioLogger.AddError(ex, "[AppUpdate] Initialization failed");
            }
            finally {
                // Placed in finally, so the timers start even when the database read fails or Init
                // returns early. A due time of 0 runs the first status refresh and the first
                // update check immediately.
                _pendingUpdateStatusCheckTimer = new Timer(PendingUpdateStatusCheckTimerTick, null, 0, GetPendingStatusCheckIntervalSeconds() * 1000);
                _newAppVersionCheckTimer = new Timer(NewUpdateCheckTimerTick, null, 0, GetUpdateCheckIntervalSeconds() * 1000);
            }
        }

        public void InstallUpdate() {
            var latestVersion = GetLatestVersionForUpdate();

            if (latestVersion == null) {
                GarlelioLogger.AddWarning("[AppUpdate] Update app clicked but there is no latest app update info in the database");
                return;
            }

            try {
                // If the downloaded installer was removed from disk, the stale record is dropped
                // and the status falls to NO_UPDATES. A quiet check then lets detection download
                // it again.
                if (!File.Exists(latestVersion.DownloadLocalPath)) {
                    var deletedCount = _appUpdateRepository.Delete(x => x.Version == latestVersion.Version);
                    GarlelioLogger.AddWarning($"[AppUpdate] Local path ({latestVersion.DownloadLocalPath}) for version" +
                        $"{latestVersion.Version} does not exist. Removed {deletedCount} record(s) from DB.");

                    CurrentPendingUpdateStatus = PendingUpdateStatus.NO_UPDATES;
                    _sparkleUpdater.CheckForUpdatesQuietly();
                    return;
                }

                // The flag is saved before handing over to NetSparkle, because installing ends in
                // CloseApplication, whose handler shuts the application down.
                _settingsHandler.TimeTrackingSettings.ShutDownReminderServiceForUpdate = true;
                _settingsHandler.UpdateTimeTrackingSettings();
                _sparkleUpdater.InstallUpdate(ToAppCastItem(latestVersion));
            }
            catch (Exception ex) {
                // Failures are only logged; the record and the status stay as they were.
                GarlelioLogger.AddError(ex, $"[AppUpdate] InstallUpdate failed for version  {latestVersion.Version}");
            }
        }

        public AppUpdateInfo GetLatestVersionForUpdate() {
            return _appUpdateRepository.GetLatestVersion();
        }

        #region PRIVATE METHODS

        /// <summary>
        /// This is an async void event handler that nothing awaits, so every failure has to be
        /// caught inside it.
        /// </summary>
        private async void AppUpdateDetected(object sender, UpdateDetectedEventArgs e) {
            try {
                // The HEAD request fetches only headers. Any status other than 200 OK leaves the
                // version for a later check.
                var request = new HttpRequestMessage(HttpMethod.Head, e.LatestVersion.DownloadLink);
                var response = await _httpClient.SendAsync(request);
                var downloadLinkIsAvailable = response.StatusCode == System.Net.HttpStatusCode.OK;

                // A running download is not restarted, and a download from an unreachable link is
                // not started.
                if (_downloadingInProgress || !downloadLinkIsAvailable) {
                    return;
                }

                // With no records, nothing has been downloaded yet, so the download starts
                // directly.
                if (_appUpdateRepository.RowsCount() == 0) {
                    await _sparkleUpdater.InitAndBeginDownload(e.LatestVersion);
                    return;
                }

                var dbLatestAppUpdates = _appUpdateRepository.GetAllOrderedByVersion();

                // The download is skipped only when the newest stored installer still exists and
                // some record matches the detected item in every field AreEqual compares; then
                // only the status is refreshed. A changed signature, size or date, or a missing
                // file, triggers a new download.
                if (FileUtil.FileExistsSafe(dbLatestAppUpdates.First().DownloadLocalPath) &&
                    dbLatestAppUpdates.Any(x => AreEqual(x, e.LatestVersion))) {
                    RefreshCurrentUpdatePendingStatus();
                    return;
                }

                await _sparkleUpdater.InitAndBeginDownload(e.LatestVersion);
            }
            catch (Exception ex) {
                GarlelioLogger.AddError(ex, "[AppUpdate] AppUpdateDetected failed");
            }
        }

        /// <summary>
        /// Called by NetSparkle once the installer is saved to path. It records the installer so
        /// the status refresh and InstallUpdate can find it.
        /// </summary>
        private async void DownloadFinished(AppCastItem item, string path) {
            try {
                // A record with the same version is removed first, so a re-download leaves one
                // record per version.
                if (_appUpdateRepository.Exists(x => x.Version == item.Version)) {
                    var deletedCount = _appUpdateRepository.Delete(x => x.Version == item.Version);
                    GarlelioLogger.AddWarning($"[AppUpdate] MSI is downloaded but already exists in the DB for " +
                                              $"version {item?.Version}. Deleted {deletedCount} record(s).");
                }

                var releaseNotesTask = _httpClient.GetAsync(item.ReleaseNotesLink);

                var releaseNotesResponse = await releaseNotesTask;
                // A failed release notes request throws here and is caught below, so no record is
                // added for this download.
                releaseNotesResponse.EnsureSuccessStatusCode();
                
                string releaseNotesText = await releaseNotesResponse.Content.ReadAsStringAsync();

                // Empty notes are only logged; the record is still stored.
                if (string.IsNullOrWhiteSpace(releaseNotesText)) {
                    GarlelioLogger.AddWarning("[AppUpdate] Empty release notes downlaoded");
                }

                var appUpdateInfo = ToAppUpdateInfo(item, path, releaseNotesText);
                _appUpdateRepository.Add(appUpdateInfo);
            }
            catch (Exception ex) {
                GarlelioLogger.AddError(ex, "[AppUpdate] DownloadFinished failed");
            }
            finally {
                // The flag is cleared after the record is added, so the refresh it triggers
                // already sees the new update.
                SetDownloadingInProgress(false);
            }
        }

        private int GetPendingStatusCheckIntervalSeconds() {
            if (!APP_UPDATE_USE_TEST_ENVIRONMENT) {
                return (int)TimeSpan.FromDays(PENDING_STATUS_CHECK_INTERVAL_DAYS).TotalSeconds;
            }

            return GetTestPendingStatusCheckIntervalSeconds();
        }

        /// <summary>
        /// The file is read on every call. A missing file, unreadable JSON or a null result falls
        /// back to 30 seconds; the update-check reader below follows the same pattern with 60.
        /// </summary>
        private int GetTestPendingStatusCheckIntervalSeconds() {
            try {
                if (!File.Exists(TempConfigFilePath)) {
                    return DEFAULT_TEST_PENDING_STATUS_CHECK_SECONDS;
                }

                var config = JsonConvert.DeserializeObject<AppUpdateConfig>(File.ReadAllText(TempConfigFilePath));
                return config.PendingUpdateStatusCheckIntervalSeconds;
            }
            catch {
                return DEFAULT_TEST_PENDING_STATUS_CHECK_SECONDS;
            }
        }

        private int GetTestUpdateCheckIntervalSeconds() {
            try {
                if (!File.Exists(TempConfigFilePath)) {
                    return DEFAULT_TEST_UPDATE_CHECK_SECONDS;
                }

                var config = JsonConvert.DeserializeObject<AppUpdateConfig>(File.ReadAllText(TempConfigFilePath));
                return config.NewUpdateCheckIntervalSeconds;
            }
            catch {
                return DEFAULT_TEST_UPDATE_CHECK_SECONDS;
            }
        }

        /// <summary>
        /// The day-based interval applies normally; in the test environment the value comes from
        /// the config file.
        /// </summary>
        private int GetUpdateCheckIntervalSeconds() {
            if (!APP_UPDATE_USE_TEST_ENVIRONMENT) {
                return (int)TimeSpan.FromDays(UPDATE_CHECK_INTERVAL_DAYS).TotalSeconds;
            }

            return GetTestUpdateCheckIntervalSeconds();
        }

        /// <summary>
        /// A quiet check shows no NetSparkle UI; a newer version arrives through UpdateDetected.
        /// </summary>
        private void NewUpdateCheckTimerTick(object state) {
            _sparkleUpdater.CheckForUpdatesQuietly();
        }

        private void PendingUpdateStatusCheckTimerTick(object state) {
            RefreshCurrentUpdatePendingStatus();
        }

        /// <summary>
        /// The status is resolved in this order. A running download wins, and no records means
        /// NO_UPDATES. A newest record whose installer is gone is deleted and a new check starts,
        /// and a running version newer than the newest record clears everything. Otherwise the
        /// status is graded by the publication date of the last record in the ordering.
        /// </summary>
        private void RefreshCurrentUpdatePendingStatus() {
            try {
                if (_downloadingInProgress) {
                    CurrentPendingUpdateStatus = PendingUpdateStatus.DOWNLOADING_IN_PROGRESS;
                    return;
                }

                var dbLatestUpdates = _appUpdateRepository.GetAllOrderedByVersion();

                if (dbLatestUpdates is null || !dbLatestUpdates.Any()) {
                    CurrentPendingUpdateStatus = PendingUpdateStatus.NO_UPDATES;
                }
                else {
                    var latestVersionInfo = dbLatestUpdates.First();
                    var latestVersionFileInfo = dbLatestUpdates.Last();

                    if (!File.Exists(latestVersionInfo.DownloadLocalPath)) {
                        var deletedCount = _appUpdateRepository.Delete(x => x.Version == latestVersionInfo.Version);
                        GarlelioLogger.AddWarning($"[AppUpdate] Local path ({latestVersionInfo.DownloadLocalPath}) for version {latestVersionInfo.Version} does not exist during status refresh." +
                            $" Removed {deletedCount} record(s) from DB.");
                        CurrentPendingUpdateStatus = PendingUpdateStatus.NO_UPDATES;
                        _sparkleUpdater.CheckForUpdatesQuietly();
                        return;
                    }

                    // For example, running 2.5.0 with a newest record of 2.4.1 clears the records.
                    // An equal version, or one that does not parse, falls through to grading; Init
                    // handles the equal case at startup.
                    if (Version.TryParse(latestVersionInfo.Version, out var latestVersionFromDb) &&
                        Version.TryParse(CurrentAppVersion, out var currentAppVersion) &&
                        currentAppVersion > latestVersionFromDb) {
                        // the latest update has been installed -> remove from DB if there is something
                        _appUpdateRepository.DeleteAll();
                        CurrentPendingUpdateStatus = PendingUpdateStatus.NO_UPDATES;
                        return;
                    }

                    CurrentPendingUpdateStatus = GetPendingUpdateStatus(latestVersionFileInfo.PublicationDate);
                }
            }
            catch (Exception ex) {
                GarlelioLogger.AddError(ex);
            }

            // Checked again after the database work, so a download that started on another thread
            // in the meantime still shows DOWNLOADING_IN_PROGRESS.
            if (_downloadingInProgress) {
                CurrentPendingUpdateStatus = PendingUpdateStatus.DOWNLOADING_IN_PROGRESS;
            }
        }

        /// <summary>
        /// Every change of the flag re-evaluates the status at once.
        /// </summary>
        private void SetDownloadingInProgress(bool downloadingInProgress) {
            _downloadingInProgress = downloadingInProgress;
            RefreshCurrentUpdatePendingStatus();
        }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// Two nulls are equal, and exactly one null is unequal. Otherwise every listed field must
        /// match, with publication dates compared by calendar day only, so a difference in time of
        /// day does not count.
        /// </summary>
        internal static bool AreEqual(AppUpdateInfo updateInfo, AppCastItem appCastItem) {
            if (updateInfo is null && appCastItem == null) {
                return true;
            }

            if (updateInfo is null || appCastItem == null) {
                return false;
            }

            return updateInfo.Version == appCastItem.Version &&
                   updateInfo.IsCriticalUpdate == appCastItem.IsCriticalUpdate &&
                   updateInfo.UpdateSize == appCastItem.UpdateSize &&
                   updateInfo.DownloadSignature == appCastItem.DownloadSignature &&
                   updateInfo.Description == appCastItem.Description &&
                   updateInfo.DownloadLink == appCastItem.DownloadLink &&
                   updateInfo.PublicationDate.Date == appCastItem.PublicationDate.Date &&
                   updateInfo.ReleaseNotesLink == appCastItem.ReleaseNotesLink &&
                   updateInfo.ReleaseNotesSignature == appCastItem.ReleaseNotesSignature &&
                   updateInfo.ShortVersion == appCastItem.ShortVersion &&
                   updateInfo.Title == appCastItem.Title;
        }

        /// <summary>
        /// Returns empty for null or empty input. Otherwise it places the ReleaseNotesHtml of
        /// critical entries only inside a div in the template. For example, records A (critical), X
        /// (not critical) and B (critical) give "&lt;div&gt;A&lt;br/&gt;B&lt;/div&gt;" at {0}; with
        /// no critical entry the div is empty.
        /// </summary>
        internal static string CreateReleaseNotesHtml(IEnumerable<AppUpdateInfo> appUpdateInfos, string htmlTemplate) {
            if (appUpdateInfos is null || appUpdateInfos.Any() == false) {
                return string.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder("<div>");
            bool first = false;

            foreach (var updateInfo in appUpdateInfos.Where(x => x.IsCriticalUpdate)) {
                // No break goes before the first critical entry. The flag turns true after it, so
                // every later entry gets one preceding break.
                var htmlBreakLine = first ? "<br/>" : string.Empty;
                stringBuilder.Append(htmlBreakLine);
                stringBuilder.Append(updateInfo.ReleaseNotesHtml);
                first = true;
            }

            stringBuilder.Append("</div>");
            return string.Format(htmlTemplate, stringBuilder);
        }

        /// <summary>
        /// DOWNLOADING_IN_PROGRESS and any other unlisted status fall to INFO.
        /// </summary>
        internal static BannerType GetBannerType(PendingUpdateStatus updateStatus) {
            return updateStatus switch {
                PendingUpdateStatus.NO_UPDATES or PendingUpdateStatus.REGULAR => BannerType.INFO,
                PendingUpdateStatus.WARNING => BannerType.WARNING,
                PendingUpdateStatus.CRITICAL => BannerType.ERROR,
                _ => BannerType.INFO,
            };
        }

        /// <summary>
        /// Age is counted in calendar days: under 15 is REGULAR, 15 to 29 is WARNING, and 30 or
        /// more is CRITICAL. For example, 20 days gives WARNING, and a future date gives a negative
        /// age and REGULAR.
        /// </summary>
        internal static PendingUpdateStatus GetPendingUpdateStatus(DateTime publicationDate) {
            var daysSincePublication = (DateTime.Now.Date - publicationDate.Date).TotalDays;

            if (daysSincePublication < 15) {
                return PendingUpdateStatus.REGULAR;
            }
            if (daysSincePublication >= 15 && daysSincePublication < 30) {
                return PendingUpdateStatus.WARNING;
            }

            return PendingUpdateStatus.CRITICAL;
        }

        /// <summary>
        /// Rebuilds the appcast item from a stored record so NetSparkle can install it. The local
        /// path and release notes text are not carried over.
        /// </summary>
        internal static AppCastItem ToAppCastItem(AppUpdateInfo appUpdateInfo) {
            return new AppCastItem {
                Description = appUpdateInfo.Description,
                DownloadLink = appUpdateInfo.DownloadLink,
                DownloadSignature = appUpdateInfo.DownloadSignature,
                IsCriticalUpdate = appUpdateInfo.IsCriticalUpdate,
                MIMEType = appUpdateInfo.MIMEType,
                OperatingSystem = appUpdateInfo.OperatingSystemString,
                PublicationDate = appUpdateInfo.PublicationDate,
                ReleaseNotesLink = appUpdateInfo.ReleaseNotesLink,
                ReleaseNotesSignature = appUpdateInfo.ReleaseNotesSignature,
                ShortVersion = appUpdateInfo.ShortVersion,
                Title = appUpdateInfo.Title,
                UpdateSize = appUpdateInfo.UpdateSize,
                Version = appUpdateInfo.Version
            };
        }

        /// <summary>
        /// The inverse mapping, which also stores the installer's local path and the downloaded
        /// release notes text.
        /// </summary>
        internal static AppUpdateInfo ToAppUpdateInfo(AppCastItem appCastItem, string downloadPath, string releaseNotesText) {
            return new AppUpdateInfo {
                DownloadLocalPath = downloadPath,
                Description = appCastItem.Description,
                DownloadLink = appCastItem.DownloadLink,
                DownloadSignature = appCastItem.DownloadSignature,
                IsCriticalUpdate = appCastItem.IsCriticalUpdate,
                MIMEType = appCastItem.MIMEType,
                OperatingSystemString = appCastItem.OperatingSystem,
                PublicationDate = appCastItem.PublicationDate,
                ReleaseNotesLink = appCastItem.ReleaseNotesLink,
                ReleaseNotesSignature = appCastItem.ReleaseNotesSignature,
                ShortVersion = appCastItem.ShortVersion,
                Title = appCastItem.Title,
                UpdateSize = appCastItem.UpdateSize,
                Version = appCastItem.Version,
                ReleaseNotesHtml = releaseNotesText
            };
        }

        #endregion

        /// <summary>
        /// Shutdown runs through the dispatcher wrapper on the current application rather than
        /// directly on the calling thread.
        /// </summary>
        private void SparkleUpdater_CloseApplication() {
            _dispatcherWrapper.Invoke(App.Current, Application.Current.Shutdown);
        }
    }

    /// <summary>
    /// The JSON shape of the test config file. Both values are seconds, which Init multiplies by
    /// 1000 for the timers.
    /// </summary>
    public class AppUpdateConfig {
        public int NewUpdateCheckIntervalSeconds { get; set; }
        public int PendingUpdateStatusCheckIntervalSeconds { get; set; }
    }
}
