using System.Collections.Specialized;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Reflection;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Services.Interfaces;
using RenleRa.Handlers;
using RenleRa.Services;

namespace Garlelio.Tests;

public class RenleRaTests
{
    [Fact]
    public async Task Start_WithoutDatabase_ExitsAtOnce()
    {
        // LocalApplicationData (the database and the log) points into an empty folder.
        var dataHome = Directory.CreateTempSubdirectory().FullName;
        // The program runs as a separate dotnet process, so its start-up and exit behave as in
        // real use.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dataHome, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RenleRa.dll"));
        // On Linux .NET resolves LocalApplicationData from XDG_DATA_HOME, which makes the child
        // look for its data in the empty folder.
        start.Environment["XDG_DATA_HOME"] = dataHome;
        using var process = Process.Start(start);
        // Both streams are read before waiting. A child that fills an unread pipe would block and
        // never exit.
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();

        // The token makes WaitForExitAsync throw after 60 seconds, so a hanging program fails the
        // test instead of stalling the run.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        await process.WaitForExitAsync(timeout.Token);

        Assert.Equal(0, process.ExitCode);
        Assert.DoesNotContain("Unhandled exception", await output + await errors);
        Directory.Delete(dataHome, true);
    }

    /// <summary>
    /// Each failing row removes exactly one part of an otherwise complete session. An expiry of -1
    /// hours writes a refresh token that has already expired.
    /// </summary>
    [Theory]
    [InlineData(false, 1, "ws1", false)] // no stored token
    [InlineData(true, -1, "ws1", false)] // the refresh token has expired
    [InlineData(true, 1, null, false)]   // no active workspace
    [InlineData(true, 1, "ws1", true)]   // a complete stored session
    public async Task Initialize_Offline_StartsOnlyWithACompleteStoredSession(bool storeToken, int refreshExpiresInHours, string activeWorkspaceId, bool expected)
    {
        using var services = new TestServices();
        if (storeToken)
            services.Get<ITokenHandler>().SaveToken(new AuthToken { userId = "u1", token = Jwt(1), refreshToken = Jwt(refreshExpiresInHours) });
        services.Get<IBootHandler>().SaveBoot(new BootData { endpoint = "http://127.0.0.1:9/api", SocketUrl = "ws://127.0.0.1:9/ws" });
        services.Get<IDomainInfoHandler>().ReplaceDomainInfo(new DomainInfo { SubdomainName = "team", ActiveWorkspaceId = activeWorkspaceId });
        services.Get<IAppConfigHandler>().SaveConfiguration(new NameValueCollection { { "WebSocketAppName", "reminder" }, { "WebSocketClientId", "c1" } });
        services.Get<ILocalDataHandler>().AddDataContainer(new GarlelioContainer
        {
            User = new User { id = "u1", email = "user@example.test", settings = new Settings() },
            Workspaces = [new Workspace { id = "ws1", workspaceSettings = new WorkspaceSettings { timeTrackingMode = "DEFAULT" } }],
            Projects = [], Tags = [], Clients = [], CustomFields = [], Permissions = [], Currencies = [], Roles = new RolesResult(),
            Data = new TimeEntriesBulk { timeEntriesList = [new TimeEntry { id = "e1", userId = "u1", workspaceId = "ws1", timeInterval = new TimeInterval { start = DateTime.UtcNow.AddHours(-1) } }] }
        });
        var settings = services.Get<ISettingsHandler>();
        // No token refresh is attempted, so loading the settings never needs the network.
        await settings.LoadLocalUserSettingsAsync("u1", "ws1", new ApiCallConfig("access", null, obtainNewTokenIfCurrentIsInvalid: false));
        // The reminder is switched on and saved so the handler below, which reads the settings
        // afresh, finds it in the database.
        settings.TimeTrackingSettings.IsReminderOn = true;
        settings.UpdateTimeTrackingSettings();

        // As RenleRa registers it, with the stored rows read anew, no network and no socket.
        var handler = new ReminderServiceHandler(services.Get<ITokenHandler>(), services.Get<IUserHandler>(), new SettingsHandler(services.Get<IUserHandler>(), services.Get<IUnitOfWork>()),
            Fake<ISocketService>.With(new() { ["StartSocketAsync"] = Task.CompletedTask, ["get_CurrentSocket"] = null }), services.Get<IBootHandler>(), new HttpErrorHandler(), services.Get<IAppConfigHandler>(),
            new LocalDataHandler(services.Get<IGarlelioContainerRepositoryEF>(), services.Get<IUnitOfWork>()), services.Get<IDomainInfoHandler>(),
            Fake<INetworkService>.With(new() { ["IsConnectedAsync"] = Task.FromResult(false) }));

        Assert.Equal(expected, await handler.InitializeAsync());
        Assert.Equal(expected, handler.IsManualEnabled && handler.IsTimerStarted); // the cached workspace and running entry were read
    }

    [Fact]
    public async Task Reminder_IsShownWithTheIntervalOnceItPassedSinceTheLastEntry()
    {
        // Just after midnight the entry ended yesterday and the start-of-day rule (12:00) decides, with the same toast.
        var service = Service(ReminderSettings(), endedMinutesAgo: 30, myStartOfDay: "12:00");

        await service.Check();

        Assert.Equal(new[] { 15 }, service.Toasts);
    }

    [Fact]
    public async Task Reminder_WithNoEntriesLoaded_FollowsTheStartOfDay()
    {
        // The start of day is set to an hour ago. With timeEntriesList null, that time is what the
        // reminder is measured from.
        var service = Service(ReminderSettings(), endedMinutesAgo: 30, myStartOfDay: DateTime.Now.AddHours(-1).ToString("HH:mm"), withoutEntries: true);

        await service.Check();

        Assert.Equal(new[] { 15 }, service.Toasts);
    }

    /// <summary>
    /// Each row breaks one condition of the defaults. Row 2 moves the window to between 1 and 2
    /// hours from now. Row 5 has 5 minutes since the last entry, which is under the 15-minute
    /// interval.
    /// </summary>
    [Theory]
    [InlineData(false, -1, 1, true, false, 30)] // reminders off
    [InlineData(true, 1, 2, true, false, 30)]   // outside the start/stop hours
    [InlineData(true, -1, 1, false, false, 30)] // no reminder day
    [InlineData(true, -1, 1, true, true, 30)]   // the last entry is still running
    [InlineData(true, -1, 1, true, false, 5)]   // less than the interval since the last entry
    public async Task Reminder_IsNotShown(bool isReminderOn, int startInHours, int stopInHours, bool onAllDays, bool running, int endedMinutesAgo)
    {
        var settings = ReminderSettings(isReminderOn, startInHours, stopInHours, onAllDays);
        var service = Service(settings, endedMinutesAgo, running: running);

        await service.Check();

        Assert.Empty(service.Toasts);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public async Task Reminder_IsCheckedOnlyWhileNoTimerRunsOnTheServer(bool timerRunning, bool expected)
    {
        // DispatchProxy receives property reads under their getter name, so the IsTimerStarted
        // property is faked as "get_IsTimerStarted". The cached flag and the server query both
        // report the same state.
        var handler = Fake<IReminderServiceHandler>.With(new()
        {
            ["get_IsTimerStarted"] = timerRunning,
            ["IsThereAnyActiveEntryAsync"] = Task.FromResult(timerRunning)
        });
        var service = Service(ReminderSettings(), 30, handler: handler);

        Assert.Equal(expected, await service.CanCheck());
    }

    /// <summary>
    /// The defaults pass every rule: reminders are on every day, every 15 minutes, in a window from
    /// an hour ago to an hour ahead.
    /// </summary>
    private static TimeTrackingSettings ReminderSettings(bool isReminderOn = true, int startInHours = -1, int stopInHours = 1, bool onAllDays = true) => new()
    {
        IsReminderOn = isReminderOn,
        RemindMeEveryXMinutes = 15,
        StartRemindingMeAt = DateTime.Now.AddHours(startInHours),
        StopRemindingMeAt = DateTime.Now.AddHours(stopInHours),
        RemindMeOnMonday = onAllDays, RemindMeOnTuesday = onAllDays, RemindMeOnWednesday = onAllDays, RemindMeOnThursday = onAllDays,
        RemindMeOnFriday = onAllDays, RemindMeOnSaturday = onAllDays, RemindMeOnSunday = onAllDays
    };

    private static RecordingReminderService Service(TimeTrackingSettings settings, int endedMinutesAgo, string myStartOfDay = null,
        bool running = false, IReminderServiceHandler handler = null, bool withoutEntries = false)
    {
        // The entry started two hours ago. A null end marks it as still running.
        var entry = new TimeEntry { timeInterval = new TimeInterval { start = DateTime.Now.AddHours(-2), end = running ? null : DateTime.Now.AddMinutes(-endedMinutesAgo) } };
        var container = new GarlelioContainer
        {
            User = new User { settings = new Settings { myStartOfDay = myStartOfDay } },
            Data = new TimeEntriesBulk { timeEntriesList = withoutEntries ? null : [entry] }
        };
        var localData = new LocalDataHandler(Fake<IGarlelioContainerRepositoryEF>.With(new() { ["GetCurrentContainer"] = container }), null);
        // The container is loaded into the handler before the service is built, so the service
        // sees it on its first check.
        localData.LoadDataContainer();
        return new RecordingReminderService(handler, Fake<ISettingsHandler>.With(new() { ["get_TimeTrackingSettings"] = settings }), localData);
    }

    /// <summary>
    /// The token has no signing credentials and carries only an expiry. A negative hour count gives
    /// a token that is already expired.
    /// </summary>
    private static string Jwt(int expiresInHours) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(expires: DateTime.UtcNow.AddHours(expiresInHours)));

    /// <summary>RenleRa's ReminderService with the Windows toast replaced by a record of the minutes it would show.</summary>
    private class RecordingReminderService(IReminderServiceHandler handler, ISettingsHandler settings, ILocalDataHandler localData)
        : ReminderService(handler, settings, localData)
    {
        public List<int> Toasts { get; } = [];
        public Task Check() => CheckRemindersAsync();
        public Task<bool> CanCheck() => CanCheckReminderAsync();
        /// <summary>
        /// The recorded value is what would have reached the toast. The Windows notification is
        /// never shown.
        /// </summary>
        protected override void ShowToastNotification(int minutesPassed) => Toasts.Add(minutesPassed);
    }

    /// <summary>An interface whose members return the given values by member name.</summary>
    public class Fake<T> : DispatchProxy
    {
        private Dictionary<string, object> _values;

        public static T With(Dictionary<string, object> values)
        {
            // DispatchProxy.Create builds the proxy itself, so the values can only be attached
            // after creation. It also requires T to be an interface.
            var fake = DispatchProxy.Create<T, Fake<T>>();
            ((Fake<T>)(object)fake)._values = values;
            return fake;
        }

        /// <summary>
        /// Lookup is by method name alone, so overloads share one value. A member missing from the
        /// dictionary throws KeyNotFoundException.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => _values[method.Name];
    }
}
