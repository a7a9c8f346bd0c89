/*
 * Starts the WPF time-tracking client. Main builds the App, whose constructor hooks the global
 * exception handlers, sets up file logging and builds a container of singletons. Main then
 * enforces a single running instance with a named mutex, registers a URL protocol, picks the login
 * or tracker window and runs the dispatcher loop. Resolved services are copied into static fields
 * that startup helpers, OnExit and the toast callback share, so InitializeServiceProvider must
 * finish before Init, HandleStartupTimerActions or OnExit use them. A second launch usually sends
 * a bring-to-front broadcast, which the running instance handles in
 * ComponentDispatcher_ThreadFilterMessage, and then shuts down.
 */
#nullable disable
using Garlelio.Infrastructure.Extensions;
using Garlelio.Infrastructure.Http;
using Garlelio.Infrastructure.Repositories;
using Garlelio.Infrastructure.Repositories.Base;
using Garlelio.Infrastructure.Services;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Managers.DataManager;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Repositories;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services;
using Garlelio.Shared.Services.Interfaces;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers;
using RenraNix.Handlers.HttpErrorHandlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.IdleDetection;
using RenraNix.IdleDetection.Interface;
using RenraNix.Pomodoro;
using RenraNix.ScreenshotRecording;
using RenraNix.View;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace RenraNix;

public partial class App : Application
{
    // Used to ensure there is a single instance of Garlelio
    private const string MUTEX_NAME = "Global\\RenraNix_7F9635C1_Unique";
    /// <summary>
    /// Holds the App instance created in Main; the message filter reaches the main window through
    /// it.
    /// </summary>
    private static App _app;
    /// <summary>
    /// Time of the last bring-to-front that was acted on; starting at MinValue lets the first
    /// message pass the 500 ms throttle.
    /// </summary>
    private static DateTime _lastWakeUpTime = DateTime.MinValue;
    private static Mutex _appMutex;
    /// <summary>
    /// True only when this process created the named mutex; OnExit checks it because releasing a
    /// mutex the thread does not own throws.
    /// </summary>
    private static bool _ownsMutex;

    /// <summary>
    /// Singletons copied from the container in InitializeServiceProvider so static code can reach
    /// them; they stay null when the constructor runs with the unit-test flag.
    /// </summary>
    private static ISettingsHandler _settingsHandler;
    private static ITimeTrackerViewModel _timeTrackerViewModel;
    private static IToastNotificationHandler _toastNotificationHandler;
    private static ITokenHandler _tokenHandler;

    /// <summary>
    /// Win32 call that sets this process's shutdown order relative to other processes; OnStartup
    /// calls it.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetProcessShutdownParameters(uint dwLevel, uint dwFlags);

    /// <summary>
    /// Builds a new interop helper on each read, so MainWindow must already be set.
    /// </summary>
    public static IntPtr MainWindowHandle => new WindowInteropHelper(Current.MainWindow).Handle;

    /// <summary>
    /// With fromUnitTests the constructor returns right after wiring the exception handlers,
    /// leaving logging, the data directory and ServiceProvider unset.
    /// </summary>
    internal App(bool fromUnitTests = false)
    {
        InitializeComponent();
        // Covers the three routes for unhandled exceptions: the UI dispatcher, any other thread,
        // and faulted tasks whose exceptions were never observed.
        Current.DispatcherUnhandledException += DispatcherOnUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

        if (fromUnitTests)
        {
            // do nothing 
            return;
        }

        // Ensure global directory for all users in the PC.
        if (!Directory.Exists(ApplicationFilesPaths.AppDataCakeDirectory))
            Directory.CreateDirectory(ApplicationFilesPaths.AppDataCakeDirectory);


        // Configure Logger
        GarlelioLogger.ConfigureLogger(new FileLogger(LoggerConfig.DefaultConfig));
        // Runs after logging is configured, so database failures inside it can be logged.
        InitializeServiceProvider();
    }

    /// <summary>
    /// Set from the container in InitializeServiceProvider; used to queue startup timer actions on
    /// the UI thread.
    /// </summary>
    public static IDispatcherWrapper DispatcherWrapper { get; private set; }
    public static IServiceProvider ServiceProvider { get; private set; }

    /// <summary>
    /// WPF needs a single-threaded apartment on the thread that runs the dispatcher loop.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            // Application.Current must exist before the Shutdown and Run calls below.
            _app = new App();
            // Passing true asks for ownership at creation; isNewInstance reports whether this call
            // created the mutex. The Global prefix places the name in the machine-wide kernel
            // namespace.
            _appMutex = new Mutex(true, MUTEX_NAME, out var isNewInstance);
            _ownsMutex = isNewInstance;

            if (!isNewInstance)
            {
                // A token launch means exactly one argument that contains accessToken or
                // refreshToken, ignoring case. For example, one argument holding
                // "refreshToken=..." qualifies, but two arguments never do.
                bool isTokenArg = args != null &&
                                  args.Length == 1 &&
                                  (args[0].Contains("accessToken", StringComparison.OrdinalIgnoreCase) ||
                                   args[0].Contains("refreshToken", StringComparison.OrdinalIgnoreCase));

                // When another instance shows its login window and this launch carries tokens, the
                // other processes are ended and this instance continues startup with those
                // arguments.
                if (ProcessUtil.IsLoginWindowActive() && isTokenArg)
                {
                    ProcessUtil.KillRemainingProccesses();
                }
                else
                {
                    // Otherwise the running instance is asked to show itself, and this one exits
                    // before the registry, shortcuts or windows are touched.
                    BroadcastHelper.SendBringToFrontBroadcastMessage();
                    Current.Shutdown();
                    return;
                }
            }

            // Check the Registry
            CheckRegistryPath();

            // Ensure Windows Taskbar shortcuts are properly rendered
            ShortcutHelper.EnsureShortcuts();

            // Init sets MainWindow, and HandleStartupTimerActions inspects that window, so Init
            // must run first.
            Init(_app, args);

            // Start the Timer
            HandleStartupTimerActions(_app, args);

            // Blocks until the application shuts down.
            _app.Run(_app.MainWindow);
        }
        catch (Exception e)
        {
            // Any startup failure is logged, then processes named RenleRa and RenraNix are ended
            // by name.
            GarlelioLogger.AddError(e, null);
            ProcessUtil.KillProcessByName("RenleRa");
            ProcessUtil.KillProcessByName("RenraNix");
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // The handle is disposed in every case, but only the owner releases the mutex.
        if (_appMutex != null)
        {
            if (_ownsMutex)
                _appMutex.ReleaseMutex();
            _appMutex.Dispose();
        }

        base.OnExit(e);
        // When no token is stored, the method returns before starting the reminder service.
        if (_tokenHandler?.GetToken() == null)
            return;

        // Receives the time-tracking settings the reminder service is started with.
        ProcessUtil.TryStartReminderService(_settingsHandler.TimeTrackingSettings);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Over Remote Desktop, hardware rendering is turned off for the whole process.
        if (SystemParameters.IsRemoteSession)
        {
            GarlelioLogger.AddInfo("Remote Desktop session detected. Forcing software rendering mode to prevent UCEERR_RENDERTHREADFAILURE.");
            System.Windows.Media.RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
        }

        // Toast activations are passed to the toast handler; the returned task is not awaited
        // here.
        ToastNotificationManagerCompat.OnActivated += toastArgs =>
        {
            _toastNotificationHandler.HandleToastNotificationAsync(toastArgs);
        };

        base.OnStartup(e);

        // Registers localization resources under "<assembly
        // name>.Localization.LocalizationStrings". For example, an assembly named RenraNix gives
        // "RenraNix.Localization.LocalizationStrings".
        var assName = Assembly.GetExecutingAssembly().GetName().Name;
        Haley.Utils.LangUtils.Register(assName + ".Localization.LocalizationStrings");

        // Ends any process named RenleRa on each startup.
        ProcessUtil.KillProcessByName("RenleRa");

        // Sees every thread message, so the bring-to-front broadcast from a second instance
        // reaches ComponentDispatcher_ThreadFilterMessage.
        ComponentDispatcher.ThreadFilterMessage += ComponentDispatcher_ThreadFilterMessage;
        // Failures in telemetry or shutdown-order setup are only logged and do not stop startup.
        try
        {
            Analytics.EnableManualSessionTracker();
            AppCenter.SetCountryCode(RegionInfo.CurrentRegion.TwoLetterISORegionName);
            // Assigned before AppCenter.Start, so the filter is in place when crash processing
            // begins.
            Crashes.ShouldProcessErrorReport = ShouldSendCrashReport;
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
            Analytics.StartSession();

            // Level 0x3FF with no flags; the system asks processes with higher levels to shut down
            // before those with lower levels.
            SetProcessShutdownParameters(0x3FFu, 0);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex, null);
        }
    }

    /// <summary>
    /// Registers nearly every type as a singleton, so each interface resolves to one shared
    /// instance for the life of the process.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        // Configure Services
        services.AddHttpClient(string.Empty, c =>
        {
            c.Timeout = TimeSpan.FromSeconds(30);
        });

        // The factory itself is a singleton. Pooling=False turns off SQLite connection pooling, so
        // connections close when their context is disposed.
        services.AddDbContextFactory<AppDbContext>(options =>
        {
            string connString = $"Data Source={ApplicationFilesPaths.EFDataBasePath};Pooling=False";
            options.UseSqlite(connString);
        }, ServiceLifetime.Singleton);

        // Http
        services.AddSingleton<IGarlelioHttpWrapper, GarlelioHttpWrapper>();

        // Repositories
        services.AddSingleton<IUnitOfWork, UnitOfWork>();

        // Wrappers
        services.AddSingleton<IDispatcherWrapper, DispatcherWrapper.DispatcherWrapper>();

        // Services
        services.AddSingleton<INetworkService, NetworkService>();
        services.AddSingleton<IDbMigratorService, DbMigratorService>();
        services.AddSingleton<ISocketService, SocketService>();

        // ViewModels
        services.AddSingleton<ITimeTrackerViewModel, TimeTrackerViewModel>();

        // DataManager
        services.AddSingleton<IDataManager, DataManager>();

        // EF Repositories
        services.AddSingleton<IAppConfigRepositoryEF, AppConfigRepositoryEF>();
        services.AddSingleton<IAppUpdateRepositoryEF, AppUpdateRepositoryEF>();
        services.AddSingleton<IAutoTrackerRepositoryEF, AutoTrackerRepositoryEF>();
        services.AddSingleton<IBootRepositoryEF, BootRepositoryEF>();
        services.AddSingleton<IDataAnalyticsRepositoryEF, DataAnalyticsRepositoryEF>();
        services.AddSingleton<IPomodoroBreakEntryRepositoryEF, PomodoroBreakEntryRepositoryEF>();
        services.AddSingleton<IScreenshotsRepositoryEF, ScreenshotsRepositoryEF>();
        services.AddSingleton<ITokenRepositoryEF, TokenRepositoryEF>();
        services.AddSingleton<IGarlelioContainerRepositoryEF, GarlelioContainerRepositoryEF>();
        services.AddSingleton<IDomainInfoRepositoryEF, DomainInfoRepositoryEF>();

        // Handlers
        services.AddSingleton<IAppConfigHandler, AppConfigHandler>();
        services.AddSingleton<IAutoTrackerDataBaseHandler, AutoTrackerDataBaseHandler>();
        services.AddSingleton<IBootHandler, BootHandler>();
        services.AddSingleton<IPomodoroBreakEntriesHandler, PomodoroBreakEntriesHandler>();
        services.AddSingleton<ISettingsHandler, SettingsHandler>();
        services.AddSingleton<ITokenHandler, TokenHandler>();
        services.AddSingleton<IUserHandler, UserHandler>();
        services.AddSingleton<ILocalDataHandler, LocalDataHandler>();
        services.AddSingleton<IDomainInfoHandler, DomainInfoHandler>();
        services.AddSingleton<IShortcutsHandler, ShortcutsHandler>();
        services.AddSingleton<IRedirectionHandler, RedirectionHandler>();
        services.AddSingleton<ITimeEntryHandler, TimeEntryHandler>();
        services.AddSingleton<ICustomFieldsHandler, CustomFieldsHandler>();
        // Built by hand so the update feed address can be chosen by the static test-environment
        // flag.
        services.AddSingleton<IAppUpdateHandler>(serviceProvider => new AppUpdateHandler(
            AppUpdateHandler.APP_UPDATE_USE_TEST_ENVIRONMENT
                ? "https://updates-test.example/garlelio/appCast.xml"
                : "https://garlelio.me/downloads/softwareUpdate/appCast.xml",
            serviceProvider.GetRequiredService<IAppUpdateRepositoryEF>(),
            serviceProvider.GetRequiredService<ISettingsHandler>(),
            serviceProvider.GetRequiredService<HttpClient>(),
            serviceProvider.GetRequiredService<IDispatcherWrapper>()
        ));
        services.AddSingleton<ILanguageHandler, LanguageHandler>();
        // Loads the light and dark dictionaries once, when the handler is first resolved, and
        // registers them under the keys Light and Dark. A dictionary that fails the cast is
        // registered as null.
        services.AddSingleton<IThemeHandler>(serviceProvider =>
        {
            Uri resourceUri;

            var themeHandler =
                new ThemeHandler(serviceProvider.GetRequiredService<ISettingsHandler>(),
                    serviceProvider.GetRequiredService<IDispatcherWrapper>());

            resourceUri = new Uri("/Resources/LightTheme.xaml", UriKind.Relative);
            var lightResourceDictionary = LoadComponent(resourceUri) as ResourceDictionary;

            resourceUri = new Uri("/Resources/DarkTheme.xaml", UriKind.Relative);
            var darkResourceDictionary = LoadComponent(resourceUri) as ResourceDictionary;

            themeHandler.AddResourceDictionary("Light", lightResourceDictionary);
            themeHandler.AddResourceDictionary("Dark", darkResourceDictionary);

            return themeHandler;
        });
        services.AddSingleton<IAutoTrackerHandler, AutoTrackerHandler>();
        services.AddSingleton<IAutoLoggingHandler, AutoLoggingHandler>();
        services.AddSingleton<IDataAnalyticsHandler, DataAnalyticsHandler>();
        services.AddSingleton<IToastNotificationHandler, ToastNotificationHandler>();
        services.AddSingleton<IDetailsWindowHandler, DetailsWindowHandler>();
        services.AddSingleton<IWorkspaceHandler, WorkspaceHandler>();
        services.AddSingleton<IAccountVerificationHandler, AccountVerificationHandler>();
        services.AddSingleton<IProjectsHandler, ProjectsHandler>();
        services.AddSingleton<ITasksHandler, TasksHandler>();
        services.AddSingleton<ITagsHandler, TagsHandler>();
        services.AddSingleton<IClientsHandler, ClientsHandler>();
        services.AddSingleton<IIdleDetector, IdleDetector>();
        services.AddSingleton<IPomodoroFeature, PomodoroFeature>();
        services.AddSingleton<IScreenshotsFeature, ScreenshotsFeature>();
        services.AddSingleton<IHttpErrorHandler, HttpErrorResponseHandler>();
        // Consumers that ask for this key get the bulk auto-tracker handler; unkeyed requests get
        // HttpErrorResponseHandler.
        services.AddKeyedSingleton<IHttpErrorHandler, BulkAddAutoTrackerHttpErrorHandler>(nameof(BulkAddAutoTrackerHttpErrorHandler));
        services.AddSingleton<IDescriptionHandler, DescriptionHandler>();
        services.AddSingleton<ISplitEntryHandler, SplitEntryHandler>();
        services.AddSingleton<ITimeZoneSyncHandler, TimeZoneSyncHandler>();

    }

    /// <summary>
    /// Builds the container, caches the shared handlers, then migrates the database and stores the
    /// app settings in it.
    /// </summary>
    private static void InitializeServiceProvider()
    {
        var serviceCollection = new ServiceCollection();
        ConfigureServices(serviceCollection);
        ServiceProvider = serviceCollection.BuildServiceProvider();

        // Singleton
        _timeTrackerViewModel = ServiceProvider.GetRequiredService<ITimeTrackerViewModel>();
        _toastNotificationHandler = ServiceProvider.GetRequiredService<IToastNotificationHandler>();
        _tokenHandler = ServiceProvider.GetRequiredService<ITokenHandler>();
        _settingsHandler = ServiceProvider.GetRequiredService<ISettingsHandler>();

        DispatcherWrapper = ServiceProvider.GetRequiredService<IDispatcherWrapper>();
        // The HTTP wrapper receives the token handler through a property after construction, not
        // through its constructor.
        ServiceProvider.GetRequiredService<IGarlelioHttpWrapper>().TokenHandler = _tokenHandler;

        // Database failures are logged and swallowed, so startup continues. Because the file
        // deletion sits in the same try, a failed migration or save leaves the settings file in
        // place.
        try
        {
            var db = ServiceProvider.GetRequiredService<AppDbContext>();
            // Migrations run before WAL mode is set and before configuration is written.
            db.MigrateDatabase();
            // Switches SQLite to write-ahead logging; the mode persists in the database file.
            db.Database.ExecuteSqlRaw("PRAGMA journal_mode=WAL;");

            // Save Configuration in DataBase
            ServiceProvider.GetRequiredService<IAppConfigHandler>()
                .SaveConfiguration(System.Configuration.ConfigurationManager.AppSettings);
            // Reached only when the migration and SaveConfiguration both return without throwing.
            File.Delete(ApplicationFilesPaths.AppSettingsFile);
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex, "Migrate db failed");
        }
    }

    /// <summary>
    /// Registers the garlelio URL protocol for the current user. The open command is rewritten on
    /// every launch, so it always points at the current executable. Errors are only logged.
    /// </summary>
    private static void CheckRegistryPath()
    {
        try
        {
            var key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\garlelio");

            if (key == null)
            {
                return;
            }

            // An empty "URL Protocol" value marks the key as a URL protocol handler.
            key.SetValue("URL Protocol", string.Empty);

            var currentProcess = Process.GetCurrentProcess();
            if (currentProcess.MainModule != null)
            {
                string applicationPath = currentProcess.MainModule.FileName;
                var commandKey =
                    Registry.CurrentUser.CreateSubKey("Software\\Classes\\garlelio\\shell\\open\\command");
                if (commandKey != null)
                {
                    // The default value holds the command line '"<exe path>" "%1"', and %1 is
                    // replaced with the full URL that was opened.
                    commandKey.SetValue(string.Empty, "\"" + applicationPath + "\" \"%1\"");
                    commandKey.Close();
                }
            }

            key.Close();
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex, null);
        }
    }

    /// <summary>
    /// Runs the data migrations and temp-file cleanup, then chooses the login or tracker view from
    /// the stored token and the arguments.
    /// </summary>
    private static void Init(Application app, string[] args)
    {
        var userHandler = ServiceProvider.GetRequiredService<IUserHandler>();

        var shortcutsHandler = ServiceProvider.GetRequiredService<IShortcutsHandler>();
        var themeHandler = ServiceProvider.GetRequiredService<IThemeHandler>();
        var languageHandler = ServiceProvider.GetRequiredService<ILanguageHandler>();
        var bootHandler = ServiceProvider.GetRequiredService<IBootHandler>();
        var dbMigrationService = ServiceProvider.GetRequiredService<IDbMigratorService>();
        var localDataHandler = ServiceProvider.GetRequiredService<ILocalDataHandler>();
        var domainInfoHandler = ServiceProvider.GetRequiredService<IDomainInfoHandler>();
        var networkService = ServiceProvider.GetRequiredService<INetworkService>();

        // Execute database migration from JSON to SQLite
        dbMigrationService.MigrateGlobalRepositoriesToEF(ApplicationFilesPaths.OldDatabasePath);

        // The screenshot import runs on the thread pool without being awaited, so window creation
        // goes ahead while it runs.
        Task.Run(async () =>
        {
            // Execute On-Disk Screenshot Files -> SQLite Database Migration
            await dbMigrationService.ImportOnDiskScreenshotsToDbAsync();
        });

        // Clean Temporary Files
        FileUtil.DeleteMultipleFilesIfExist(new []
        {
            ApplicationFilesPaths.ACTCheckToken,
            ApplicationFilesPaths.ShowTempFile,
            ApplicationFilesPaths.LogoutTempFile,
        });

        // If Authentication Failed or First Time Login Access, goes to Login View
        if (!_tokenHandler.TokenExists())
        {
            // With no token and no arguments, the login view opens. With arguments, they are
            // handed to TimeTrackerViewModel.Args and the tracker view opens instead.
            if (args == null || args.Length <= 0)
            {
                app.MainWindow = new LoginView(
                    userHandler,
                    _tokenHandler,
                    languageHandler,
                    bootHandler,
                    themeHandler,
                    domainInfoHandler,
                    networkService);
                return;
            }

            TimeTrackerViewModel.Args = args;
            app.MainWindow = new TimeTrackerView(_timeTrackerViewModel, _settingsHandler, shortcutsHandler, localDataHandler);
            return;
        }

        var token = _tokenHandler.GetToken();
        // A stored token opens the tracker only if CheckTokenAvailability accepts its refresh
        // token; otherwise the login view is shown.
        if (token != null && _tokenHandler.CheckTokenAvailability(token.refreshToken))
        {
            app.MainWindow = new TimeTrackerView(_timeTrackerViewModel, _settingsHandler, shortcutsHandler, localDataHandler);
        }
        else
        {
            app.MainWindow = new LoginView(userHandler, _tokenHandler, languageHandler, bootHandler, themeHandler, domainInfoHandler, networkService);
        }
    }

    /// <summary>
    /// Acts only when Init picked the tracker view and its DataContext is the tracker view model.
    /// </summary>
    private static void HandleStartupTimerActions(Application app, string[] args)
    {
        if (app.MainWindow is not TimeTrackerView dashboardView)
            return;

        if (dashboardView.DataContext is not ITimeTrackerViewModel timeTrackerViewModel)
        {
            return;
        }

        // Copies the displayed time text into the duration text box before any timer action.
        dashboardView.TbDuration.Text = dashboardView.TbTime.Text;

        // A first argument of startTimer or addMissingTime, as sent by the reminder service, runs
        // the matching toast action. Any other argument, or none, falls through to the auto-start
        // setting.
        if (args is { Length: > 0 } &&
            args[0] is "startTimer" or "addMissingTime")
        {
            DispatcherWrapper.InvokeAsync(Current, async () =>
            {
                // Waits for the view model's startup completion source before restoring the window
                // and acting.
                await timeTrackerViewModel.AppStartingUpTCS.Task;
                await GarlelioWindow.RestoreWindowAsync(dashboardView);
                GarlelioLogger.AddInfo("Action executed from the reminder service notification:" + args[0]);

                if (args.Length > 0 && args[0].Equals("startTimer"))
                {
                    await _toastNotificationHandler.StartTimerToastButtonAsync();
                }
                else if (args.Length > 0 && args[0].Equals("addMissingTime"))
                {
                    await _toastNotificationHandler.AddMissingTimerToastButtonAsync();
                }
            });
        }
        else
        {
            // Start Timer when Application Starts
            TimeTrackingSettings timeTrackingSettings = _settingsHandler.TimeTrackingSettings;
            // The property pattern is false when the settings are null.
            if (timeTrackingSettings is { StartTimerWhenAppStarts: true })
            {
                DispatcherWrapper.InvokeAsync(Current, async () =>
                {
                    await timeTrackerViewModel.AppStartingUpTCS.Task;
                    await GarlelioWindow.RestoreWindowAsync(dashboardView);

                    // Skips the start when a timer is already running or the application is
                    // disabled; a failed start is only logged.
                    if (!timeTrackerViewModel.IsStarted && timeTrackerViewModel.IsApplicationEnabled)
                    {
                        var result = await timeTrackerViewModel.StartTimerAsync(new(
                            Garlelio.Shared.Enums.TimerType.REGULAR,
                            true));

                        if (!result)
                        {
                            GarlelioLogger.AddWarning("Failed to start timer on app startup when StartTimerWhenAppStarts is set");
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Messages other than WM_SHOWME pass through untouched. Repeats within 500 ms are marked
    /// handled but do not wake the window. For example, messages at 0, 300 and 600 ms wake it at 0
    /// and 600.
    /// </summary>
    private void ComponentDispatcher_ThreadFilterMessage(ref MSG msg, ref bool handled)
    {
        if (msg.message != BroadcastHelper.WM_SHOWME)
        {
            return;
        }

        if ((DateTime.Now - _lastWakeUpTime).TotalMilliseconds > 500)
        {
            _lastWakeUpTime = DateTime.Now;
            GarlelioWindow.WakeUpWindow(_app.MainWindow, _settingsHandler?.GeneralSettings);
        }
        handled = true;
    }


    /// <summary>
    /// Three known WPF failures, checked in order, are marked handled so the dispatcher keeps
    /// running. Everything else is logged as critical and left unhandled.
    /// </summary>
    private void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        if (e?.Exception != null && e.Exception.IsDwmException())
        {
            GarlelioLogger.AddWarning("Suppressed DWM composition disabled exception (0x80263001) to prevent crash.");
            e.Handled = true;
            return;
        }

        if (e?.Exception != null && e.Exception.IsRenderThreadFailureException())
        {
            GarlelioLogger.AddWarning("WPF Render Thread Failure (0x88980406) detected. Switching process render mode to SoftwareOnly to recover.");
            try
            {
                // The exception is marked handled even if this switch throws.
                System.Windows.Media.RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, "Failed to switch render mode to SoftwareOnly.");
            }
            e.Handled = true;
            return;
        }

        if (e?.Exception != null && e.Exception.IsWpfThemeChangeCrash())
        {
            GarlelioLogger.AddWarning("Suppressed WPF internal binding engine NullReferenceException (SetupDefaultValueConverter) during theme/style change to prevent crash.");
            e.Handled = true;
            return;
        }

        GarlelioLogger.AddCritical(e?.Exception, "DispatcherOnUnhandledException failed");
    }

    /// <summary>
    /// Returns false only when IsSuppressedExceptionText recognizes the stack trace. Any exception
    /// during the check falls back to sending the report.
    /// </summary>
    private static bool ShouldSendCrashReport(ErrorReport report)
    {
        try
        {
            if (!(report?.StackTrace).IsSuppressedExceptionText())
            {
                return true;
            }

            GarlelioLogger.AddInfo($"Skipped AppCenter report {report.Id} for an exception that was handled.");
            return false;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Only logs the exception object; nothing here keeps the process alive.
    /// </summary>
    private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        GarlelioLogger.AddCritical(null, $"CurrentDomainOnUnhandledException failed: {e?.ExceptionObject}");
    }

    /// <summary>
    /// Only logs the task's exception.
    /// </summary>
    private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        GarlelioLogger.AddCritical(e?.Exception, "TaskScheduler_UnobservedTaskException failed");
    }
}
