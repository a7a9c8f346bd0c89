/*
 * Keeps the reminder app's view of the signed-in user, active workspace and time entries in step
 * with the server, and tracks whether a timer is running. InitializeAsync reads the token, boot
 * data, domain info and the stored data container, then refreshes the user, workspace and time
 * entries from the server when online, applies the language setting and opens a socket. Socket
 * messages about time entries reload the entries and recompute IsTimerStarted. A changed token
 * restarts the socket, and a network status change reruns initialization. Three static semaphores,
 * shared by all instances, serialize initialization, network-change handling and socket message
 * processing.
 */
using System.Net.NetworkInformation;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Signing;
using RenleRa.Localization;
using Microsoft.Toolkit.Uwp.Notifications;

namespace RenleRa.Handlers
{
    public class ReminderServiceHandler : IReminderServiceHandler
    {
        private readonly ITokenHandler _tokenHandler;
        private readonly IUserHandler _userHandler;
        private readonly IBootHandler _bootHandler;
        private readonly IHttpErrorHandler _httpErrorHandler;
        private readonly ISettingsHandler _settingsHandler;
        private readonly IAppConfigHandler _appConfigHandler;
        private readonly ILocalDataHandler _localDataHandler;
        private readonly IDomainInfoHandler _domainInfoHandler;
        private readonly INetworkService _networkService;
        private readonly ISocketService _socketService;

        /// <summary>
        /// Static, so message handling is serialized across every instance; a reload and timer
        /// check finish before the next socket message is processed.
        /// </summary>
        private static readonly SemaphoreSlim _socketMessageSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes network-change events so that quick connectivity flips queue up their
        /// reinitializations instead of running them side by side.
        /// </summary>
        private static readonly SemaphoreSlim _networkChangeSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards InitializeAsync, which can be entered both by its callers and by
        /// NetworkStatusChanged.
        /// </summary>
        private static readonly SemaphoreSlim _initializationSemaphore = new SemaphoreSlim(1, 1);

        public User User
        {
            get { return _localDataHandler.DataContainer.User; }
        }

        public TimeEntriesBulk TimeEntriesBulk
        {
            get { return _localDataHandler.DataContainer.Data; }
        }

        public Workspace? ActiveWorkspace
        {
            get
            {
                // Null when the workspace list or DomainInfo is null, or when no stored workspace
                // has the id DomainInfo names as active.
                return _localDataHandler.DataContainer.Workspaces?.FirstOrDefault(x => x.id == DomainInfo?.ActiveWorkspaceId);
            }
        }

        /// <summary>
        /// Replaced by InitializeAsync on every run and by TokenChanged whenever the token handler
        /// raises a new token.
        /// </summary>
        public AuthToken? AuthToken { get; private set; }
        public DomainInfo? DomainInfo { get; private set; }
        public bool IsTimerStarted { get; set; }
        public bool IsManualEnabled { get; set; }

        public ReminderServiceHandler(
            ITokenHandler tokenHandler,
            IUserHandler userHandler,
            ISettingsHandler settingsHandler,
            ISocketService socketService,
            IBootHandler bootHandler,
            IHttpErrorHandler httpErrorHandler,
            IAppConfigHandler appConfigHandler,
            ILocalDataHandler localDataHandler,
            IDomainInfoHandler domainInfoHandler,
            INetworkService networkService
        )
        {
            _tokenHandler = tokenHandler;
            _userHandler = userHandler;
            _bootHandler = bootHandler;
            _httpErrorHandler = httpErrorHandler;
            _settingsHandler = settingsHandler;
            _appConfigHandler = appConfigHandler;
            _localDataHandler = localDataHandler;
            _domainInfoHandler = domainInfoHandler;
            _networkService = networkService;
            _socketService = socketService;

            // A changed token restarts the socket with the new credentials; a failed token refresh
            // ends the process.
            _tokenHandler.TokenChanged += TokenChanged;
            _tokenHandler.ObtainTokenFailed += RefreshTokensFailed;

            // The connectivity event is subscribed only when the OS major version is 10 or higher,
            // so older systems get no automatic reinitialization.
            if (Environment.OSVersion.Version.Major >= 10)
            {
                Windows.Networking.Connectivity.NetworkInformation.NetworkStatusChanged += NetworkStatusChanged;
            }
        }

        public async Task<bool> InitializeAsync()
        {
            try
            {
                // Concurrent callers wait here; the finally block releases the semaphore on every
                // exit path, including the early returns below.
                await _initializationSemaphore.WaitAsync();

                AuthToken = _tokenHandler.GetToken();
                _userHandler.Boot = _bootHandler.GetBoot();

                // With no stored token, or a refresh token the handler reports unavailable,
                // initialization stops before any network or data access.
                if (AuthToken == null || !_tokenHandler.CheckTokenAvailability(AuthToken.refreshToken))
                {
                    return false;
                }

                var internentConnectionExists = await _networkService.IsConnectedAsync();
                DomainInfo = _domainInfoHandler.GetDomainInfo();
                _localDataHandler?.LoadDataContainer();

                if (_localDataHandler?.DataContainer == null)
                {
                    GarlelioLogger.AddError(null, "ReminderService InitializeAsync - cannot find data container.");
                    return false;
                }

                // When offline, the user already in the loaded data container is kept, so the app
                // can still start from cached data.
                if (internentConnectionExists)
                {
                    _localDataHandler.DataContainer.User = await _userHandler.GetUser(CreateDefaultApiConfigData(_httpErrorHandler), AuthToken.userId);
                }

                if (User == null)
                {
                    return false;
                }

                Workspace? workspace;
                if (internentConnectionExists)
                {
                    // Online, the active workspace is fetched fresh; offline, the cached copy with
                    // the same id is used instead.
                    workspace = await _userHandler.GetWorkspace(ActiveWorkspace?.id, CreateDefaultApiConfigData(_httpErrorHandler));
                }
                else
                {
                    workspace = _localDataHandler.DataContainer.Workspaces.FirstOrDefault(x => x.id == ActiveWorkspace.id);
                }
                var workspaceSettings = workspace?.workspaceSettings;

                // Manual entry is enabled only when workspace settings exist and the tracking mode
                // is exactly "DEFAULT"; a missing workspace disables it.
                IsManualEnabled = workspaceSettings != null && workspaceSettings.timeTrackingMode == "DEFAULT";
                // Settings are loaded with a config that carries no HTTP error handler, unlike the
                // user and workspace calls above.
                await _settingsHandler.LoadLocalUserSettingsAsync(User.id, ActiveWorkspace.id, CreateDefaultApiConfigData());
                SetupLanguage(_settingsHandler.GeneralSettings);

                if (internentConnectionExists)
                {
                    _localDataHandler.DataContainer.Data = await _userHandler.GetTimeEntries(User.id, ActiveWorkspace?.id, ActiveWorkspace?.workspaceSettings?.timeViewMode, new ApiCallConfig(AuthToken.token, DomainInfo?.SubdomainName, _httpErrorHandler));
                }
                // Runs after the entries are refreshed, because the offline path of
                // IsThereAnyActiveEntryAsync reads TimeEntriesBulk.
                IsTimerStarted = await IsThereAnyActiveEntryAsync();

                // Started last, because the socket data needs User.email and AuthToken.token, both
                // set above.
                await StartSocketListeningAsync();

                return true;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, "InitializeAsync failed");
                return false;
            }
            finally
            {
                _initializationSemaphore.Release();
            }
        }

        public async Task<bool> IsThereAnyActiveEntryAsync()
        {
            try
            {
                var isOnline = await _networkService.IsConnectedAsync();
                if (!isOnline)
                {
                    // Offline, an entry counts as running when it has a time interval with no end;
                    // an entry with no interval is ignored.
                    return TimeEntriesBulk.timeEntriesList.Any(e => e.timeInterval != null && e.timeInterval.end is null);
                }

                // Online, the server decides, so entries started on another device are also seen.
                return await _userHandler
                    .IsTimerRunningOnServer(ActiveWorkspace?.id, User.id, new ApiCallConfig(AuthToken.token, DomainInfo?.SubdomainName, _httpErrorHandler));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, "GetActiveEntries failed");
                // Any failure is reported as no running timer.
                return false;
            }
        }

        private void RefreshTokensFailed()
        {
            ProcessUtil.KillCurrentProcess();
        }

        private void TokenChanged(AuthToken? newAuthToken)
        {
            try
            {
                // Example: a refresh that returns the same token string sets this false, so the
                // token is still stored but the socket is not restarted.
                bool tokenChanged = AuthToken == null || AuthToken.token != newAuthToken?.token;
                // The stored token is rebuilt from the raised one on every event, even when only
                // non-token fields changed.
                AuthToken = new AuthToken(newAuthToken);

                if (tokenChanged)
                {
                    // Restarts only a socket that already exists; the call is not awaited, so the
                    // event handler returns at once.
                    if (_socketService?.CurrentSocket is not null)
                    {
                        _ = StartSocketListeningAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, "Token changed event failed");
                // Any failure while applying a new token ends the process.
                ProcessUtil.KillCurrentProcess();
            }
        }

        private async Task StartSocketListeningAsync()
        {
            // The boot data is read again here rather than taken from _userHandler.Boot.
            var socketData = new GarlelioSocketData(
                User.email,
                AuthToken.token,
                _appConfigHandler.GetConfiguration("WebSocketAppName"),
                _appConfigHandler.GetConfiguration("WebSocketClientId"),
                _bootHandler.GetBoot()
            );

            await _socketService.StartSocketAsync(socketData, async (responseMessage) =>
            {
                try
                {
                    await _socketMessageSemaphore.WaitAsync();
                    GarlelioLogger.AddDebug("Socket message received: " + responseMessage);

                    // Only the four time-entry events trigger work; any other message is logged
                    // and otherwise ignored.
                    switch (responseMessage)
                    {
                        case "TIME_ENTRY_STARTED":
                        case "TIME_ENTRY_STOPPED":
                        case "TIME_ENTRY_DELETED":
                        case "TIME_ENTRY_CREATED":
                            // Entries are reloaded first so that the timer check that follows sees
                            // current data.
                            await LoadDataFromServerAsync();
                            IsTimerStarted = await IsThereAnyActiveEntryAsync();
                            break;
                    }
                }
                finally
                {
                    _socketMessageSemaphore?.ReleaseSafe();
                }
            });
        }


        /// <summary>
        /// Every argument may be null, and the socket connection id is included only when a socket
        /// currently exists. Callers that omit the error handler get a config without one.
        /// </summary>
        public ApiCallConfig CreateDefaultApiConfigData(
            IHttpErrorHandler httpErrorHandler = null,
            GarlelioSignature signature = null,
            bool obtainNewTokenIfCurrentIsInvalid = true,
            RetryData? internetConnectionCheckRetryData = null,
            RetryData? retryData = null)
        {
            return new ApiCallConfig(
            AuthToken?.token,
            DomainInfo?.SubdomainName,
            httpErrorHandler,
            _socketService?.CurrentSocket?.ConnectionId,
            signature,
            obtainNewTokenIfCurrentIsInvalid,
            internetConnectionCheckRetryData,
            retryData
        );
        }

        /// <summary>
        /// An async void event handler, so exceptions are caught here because none can reach the
        /// event source; InitializeAsync adds its own serialization inside this one.
        /// </summary>
        private async void NetworkStatusChanged(object sender)
        {
            try
            {
                await _networkChangeSemaphore.WaitAsync();
                await InitializeAsync();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
            finally
            {
                _networkChangeSemaphore.Release();
            }
        }

        private async Task LoadDataFromServerAsync()
        {
            try
            {
                // With no token or no connection, the cached entries are left as they are.
                if (AuthToken == null || !await _networkService.IsConnectedAsync())
                {
                    return;
                }

                _localDataHandler.DataContainer.Data = await _userHandler.GetTimeEntries(User.id, ActiveWorkspace?.id, ActiveWorkspace?.workspaceSettings?.timeViewMode, new ApiCallConfig(AuthToken.token, DomainInfo?.SubdomainName, _httpErrorHandler));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, "LoadDataFromServerAsync failed");
            }
        }

        private static void SetupLanguage(GeneralSettings? settings)
        {
            // Falls back to ENG when settings or their Language are null, and applies the same
            // culture to the localized strings and to the app culture.
            var cultureInfo = new System.Globalization.CultureInfo((settings?.Language ?? Language.ENG).GetLanguageCode());
            LocalizationStrings.Culture = cultureInfo;
            AppCulture.CurrentCulture = cultureInfo;
            AppCulture.CurrentUICulture = cultureInfo;
        }
    }

    /// <summary>
    /// The surface used by the rest of the app: the two state flags plus initialization and the
    /// running-timer check.
    /// </summary>
    public interface IReminderServiceHandler
    {
        bool IsTimerStarted { get; set; }
        bool IsManualEnabled { set; get; }

        Task<bool> InitializeAsync();
        Task<bool> IsThereAnyActiveEntryAsync();
    }
}
