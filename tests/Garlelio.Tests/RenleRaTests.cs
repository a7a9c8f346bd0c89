using System.Diagnostics;
using System.Reflection;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Repositories.EFRepositories;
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
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dataHome, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RenleRa.dll"));
        start.Environment["XDG_DATA_HOME"] = dataHome;
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        await process.WaitForExitAsync(timeout.Token);

        Assert.Equal(0, process.ExitCode);
        Assert.DoesNotContain("Unhandled exception", await output + await errors);
        Directory.Delete(dataHome, true);
    }

    [Fact]
    public async Task Reminder_IsShownWithTheIntervalOnceItPassedSinceTheLastEntry()
    {
        // Just after midnight the entry ended yesterday and the start-of-day rule (12:00) decides, with the same toast.
        var service = Service(ReminderSettings(), endedMinutesAgo: 30, myStartOfDay: "12:00");

        await service.Check();

        Assert.Equal(new[] { 15 }, service.Toasts);
    }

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
        var handler = Fake<IReminderServiceHandler>.With(new()
        {
            ["get_IsTimerStarted"] = timerRunning,
            ["IsThereAnyActiveEntryAsync"] = Task.FromResult(timerRunning)
        });
        var service = Service(ReminderSettings(), 30, handler: handler);

        Assert.Equal(expected, await service.CanCheck());
    }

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
        bool running = false, IReminderServiceHandler handler = null)
    {
        var entry = new TimeEntry { timeInterval = new TimeInterval { start = DateTime.Now.AddHours(-2), end = running ? null : DateTime.Now.AddMinutes(-endedMinutesAgo) } };
        var container = new GarlelioContainer
        {
            User = new User { settings = new Settings { myStartOfDay = myStartOfDay } },
            Data = new TimeEntriesBulk { timeEntriesList = [entry] }
        };
        var localData = new LocalDataHandler(Fake<IGarlelioContainerRepositoryEF>.With(new() { ["GetCurrentContainer"] = container }), null);
        localData.LoadDataContainer();
        return new RecordingReminderService(handler, Fake<ISettingsHandler>.With(new() { ["get_TimeTrackingSettings"] = settings }), localData);
    }

    /// <summary>RenleRa's ReminderService with the Windows toast replaced by a record of the minutes it would show.</summary>
    private class RecordingReminderService(IReminderServiceHandler handler, ISettingsHandler settings, ILocalDataHandler localData)
        : ReminderService(handler, settings, localData)
    {
        public List<int> Toasts { get; } = [];
        public Task Check() => CheckRemindersAsync();
        public Task<bool> CanCheck() => CanCheckReminderAsync();
        protected override void ShowToastNotification(int minutesPassed) => Toasts.Add(minutesPassed);
    }

    /// <summary>An interface whose members return the given values by member name.</summary>
    public class Fake<T> : DispatchProxy
    {
        private Dictionary<string, object> _values;

        public static T With(Dictionary<string, object> values)
        {
            var fake = DispatchProxy.Create<T, Fake<T>>();
            ((Fake<T>)(object)fake)._values = values;
            return fake;
        }

        protected override object Invoke(MethodInfo method, object[] args) => _values[method.Name];
    }
}
