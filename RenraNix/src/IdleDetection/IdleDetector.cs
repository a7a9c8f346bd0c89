/*
 * Measures how long the user has been inactive while a time entry runs, and shows a modal that
 * lets the user decide what happens to that idle time. A one-second timer samples the system idle
 * state and adds to IdleTime once the configured minimum is reached. Callers test CanCheckIdle and
 * then call HandleIdleAsync. That method shows the modal on the dispatcher and then either
 * restarts counting or trims the entry by the idle time and applies the chosen option. Local
 * prompts and socket-originated prompts take separate paths, and the socket path splits again when
 * an entry is to be continued.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RenraNix.AutoTracker;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.IdleDetection.Interface;
using RenraNix.Localization;
using RenraNix.View;
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Setting;
using Garlelio.Shared.Model.TimeEntryPutRequests;
using Garlelio.Shared.Timers;

namespace RenraNix.IdleDetection
{
    public class IdleDetector : IIdleDetector, ITimeTrackerViewModelAware
    {
        private readonly IDetailsWindowHandler _detailsWindowHandler;
        private readonly IHttpErrorHandler _httpErrorHandler;
        private readonly IAppTimer _idleTimer;
        private readonly ILocalDataHandler _localDataHandler;
        private readonly IPomodoroBreakEntriesHandler _pomodoroBreakEntriesHandler;
        private readonly ISettingsHandler _settingsHandler;
        private readonly ITimeEntryHandler _timeEntryHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IUserHandler _userHandler;
        /// <summary>
        /// The last input time seen by the tick. A change marks the start of a new idle stretch;
        /// Reset sets it back to zero.
        /// </summary>
        private long _lastInput;
        public IdleDetector(ITimeEntryHandler timeEntryHandler, IDetailsWindowHandler detailsWindowHandler, ISettingsHandler settingsHandler,
            IHttpErrorHandler httpErrorHandler, IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandler, IUserHandler userHandler,
            ILocalDataHandler localDataHandler, IDispatcherWrapper dispatcherWrapper)
        {
            IdleTime = TimeSpan.Zero;
            _userHandler = userHandler;
            _localDataHandler = localDataHandler;
            _settingsHandler = settingsHandler;
            _timeEntryHandler = timeEntryHandler;
            _detailsWindowHandler = detailsWindowHandler;
            _dispatcherWrapper = dispatcherWrapper;
            // A tick period of 1000 ms; StartIdleTimer passes the same period, and the tick logic
            // adds one second per tick.
            _idleTimer = new AppTimer(IdleTimer_Tick, null, 1000);
            _httpErrorHandler = httpErrorHandler;
            _pomodoroBreakEntriesHandler = pomodoroBreakEntriesHandler;
        }

        /// <summary>
        /// Compares the accumulated minutes to the configured minimum: with a minimum of 5 and
        /// IdleTime at 4.9 minutes it is false.
        /// </summary>
        public bool HasEnoughIdleTime => IdleTime.TotalMinutes >= TimeSpan.FromMinutes(_settingsHandler.TimeTrackingSettings.IdleDetectionMinimum).TotalMinutes;

        public TimeSpan IdleTime { get; set; }

        public bool IsRunning => _idleTimer.IsRunning;


        /// <summary>
        /// Assigned from outside through ITimeTrackerViewModelAware. The result handlers
        /// dereference it without a null check, so it must be set before HandleIdleAsync runs.
        /// </summary>
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }
        /// <summary>
        /// Stays true for all of HandleIdleAsync, including while the modal and the follow-up
        /// actions are awaited.
        /// </summary>
        public bool HandlingIdleIsInProgress { get; private set; }

        /// <summary>
        /// All four conditions must hold, so break and pomodoro break entries are never checked for
        /// idle.
        /// </summary>
        public bool CanCheckIdle(TimeEntry timeEntry) => _settingsHandler.TimeTrackingSettings.IdleDetectionEnabled &&
                                                         timeEntry != null &&
                                                         !timeEntry.IsBreakOrPomodoroBreakEntry(_pomodoroBreakEntriesHandler) &&
                                                         HasEnoughIdleTime;

        public async Task HandleIdleAsync(TimeEntry runningEntry, StopTimerResult stopResult, bool fromSocket, TimeEntry timeEntryToContinue = null,
            List<IdleOption> disabledOptions = null)
        {
            try
            {
                HandlingIdleIsInProgress = true;
                // Brings the time tracking window forward, because it becomes the owner of the
                // idle modal.
                await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);

                // Both values are captured before any reset, so the later trimming uses the idle
                // stretch that triggered the prompt; the duration is the current UTC time minus
                // the entry's start.
                var currentIdleTime = IdleTime;
                var currentEntryDuration = DateTimeUtil.CurrentUtcTime - runningEntry.timeInterval.start;

                // For socket prompts the local timer is stopped and zeroed at once, and it stays
                // stopped because the restart branch below runs only for local prompts.
                if (fromSocket) Reset();
                DialogResult<IdleOption> idleModalResult = null;


                // The view model and view are created on the UI dispatcher; idleModalResult is
                // assigned inside the lambda and read after the await.
                await _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
                {
                    var idleViewModel = new IdleViewModel(currentIdleTime, TimeTrackerViewModel,
                        GetEnabledIdleOptions(disabledOptions));
                    var idleView = new IdleView(idleViewModel) { Owner = GarlelioWindow.TimeTrackerWindow };
                    idleModalResult = await idleView.ShowModalAsync();
                });

                // Closing the modal without a choice is treated the same as IGNORE.
                var keepWorking = idleModalResult.Cancelled || idleModalResult.Result == IdleOption.IGNORE;

                GarlelioLogger.AddInfo($"Idle option chosen {idleModalResult?.Result}. Idle modal opened from socket:{fromSocket}.");

                if (!fromSocket)
                {
                    // Keep working means counting starts again from zero and the running entry is
                    // left untouched.
                    if (keepWorking)
                    {
                        ResetAndRestartIdleTimer();
                    }
                    else
                    {
                        // The timer stays stopped while the entry is trimmed and the chosen option
                        // is applied.
                        StopIdleTimer();
                        // If the entry lacks required fields, the details window opens first and
                        // the idle handling then runs on the edited entry it returns.
                        if (stopResult.HasMissingRequiredFields)
                        {
                            // The callback completes this source, so HandleIdleAsync does not
                            // return until the details window closes.
                            var detailsWindowCompletionSource = new TaskCompletionSource();
                            await _detailsWindowHandler.HandleDetailsWindowForExistingEntryAsync(runningEntry,
                                onDetailsClosed: async detailsResult =>
                                {
                                    try
                                    {
                                        // If the details window does not succeed, nothing is
                                        // stopped or trimmed and the idle timer stays stopped.
                                        if (!detailsResult.IsSuccess) return;
                                        await HandleIdleModalResultFromWinAppAsync(detailsResult.Result.OutputEntries[0],
                                            idleModalResult.Result, timeEntryToContinue,
                                            currentEntryDuration, currentIdleTime);
                                    }
                                    finally
                                    {
                                        // Runs in finally, so the outer await finishes even when
                                        // the handling throws.
                                        detailsWindowCompletionSource.TrySetResult();
                                    }
                                });
                            await detailsWindowCompletionSource.Task;
                        }
                        else
                        {
                            await HandleIdleModalResultFromWinAppAsync(runningEntry, idleModalResult.Result, timeEntryToContinue,
                                currentEntryDuration, currentIdleTime);

                        }
                    }
                }
                else
                {
                    // With nothing to continue, the server entry is adjusted directly; otherwise
                    // the continue variant runs, and it rejects IGNORE and DISCARD_CONTINUE.
                    if (timeEntryToContinue == null)
                        await HandleIdleModalResultFromWebAsync(runningEntry, idleModalResult.Result,
                            currentEntryDuration, currentIdleTime);
                    else
                        await HandleIdleModalResultFromWebWhenContinueAsync(runningEntry, idleModalResult.Result,
                            currentEntryDuration, currentIdleTime);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Cleared on both success and failure, so the flag never stays set after the
                // method exits.
                HandlingIdleIsInProgress = false;
            }
        }

        /// <summary>
        /// Idle counting runs only for a started, non-break entry with detection enabled; every
        /// other case stops the timer and clears the accumulated idle time.
        /// </summary>
        public void HandleIdleTimerOnStartedChanged(bool isTimerStarted, TimeEntry runningEntry)
        {
            if (!_settingsHandler.TimeTrackingSettings.IdleDetectionEnabled)
            {
                Reset();
                return;
            }

            if (isTimerStarted)
            {
                if (runningEntry != null && !runningEntry.IsBreakOrPomodoroBreakEntry(_pomodoroBreakEntriesHandler))
                    ResetAndRestartIdleTimer();
                else
                    Reset();
            }
            else
            {
                Reset();
            }
        }

        public void Reset()
        {
            StopIdleTimer();
            _lastInput = 0;
            IdleTime = TimeSpan.Zero;
        }

        public void ResetAndRestartIdleTimer()
        {
            Reset();
            StartIdleTimer();
        }

        public void StartIdleTimer() => _idleTimer.Start(1000);

        public void StopIdleTimer() => _idleTimer.Stop();

        private async Task HandleIdleModalResultFromWinAppAsync(TimeEntry runningEntry, IdleOption selectedOption, TimeEntry timeEntryToContinue,
            TimeSpan runningEntryDuration, TimeSpan currentIdleTime)
        {
            // Stops the running entry with its duration forced to the entry length minus the idle
            // time: 60 minutes running with 15 minutes idle gives a 45-minute entry.
            await TimeTrackerViewModel.StopTimerAsync(new StopTimerConfig(false, null, true, true, null, runningEntryDuration - currentIdleTime, null)
            {
                IgnoreStoppingAlreadyInProgress = true
            });

            switch (selectedOption)
            {
                case IdleOption.DISCARD:
                    // DISCARD only drops the idle span; it resumes an entry only when a separate
                    // entry to continue was supplied.
                    if (!string.IsNullOrWhiteSpace(timeEntryToContinue?.id))
                        await TimeTrackerViewModel.ContinueTimeEntryAsync(timeEntryToContinue.id);
                    break;
                case IdleOption.DISCARD_CONTINUE:
                    // DISCARD_CONTINUE restarts the same entry when no other entry was supplied.
                    await TimeTrackerViewModel.ContinueTimeEntryAsync(timeEntryToContinue == null ? runningEntry.id : timeEntryToContinue.id);
                    break;
                case IdleOption.ADD_IDLE_AS_NEW_ENTRY:
                    // The idle span becomes its own entry right after the trimmed one, and the
                    // list is refreshed before any continue.
                    await AddIdleEntryAsync(runningEntry, currentIdleTime);
                    await TimeTrackerViewModel.RefreshTimeEntriesListAsync();
                    if (timeEntryToContinue != null) await TimeTrackerViewModel.ContinueTimeEntryAsync(timeEntryToContinue.id);
                    break;
            }
        }

        private async Task HandleIdleModalResultFromWebAsync(TimeEntry runningEntry, IdleOption selectedOption, TimeSpan runningEntryDuration,
            TimeSpan currentIdleTime)
        {
            // Both branches below depend on server calls, so while offline a socket prompt changes
            // nothing.
            if (TimeTrackerViewModel.IsOffline) return;

            // IGNORE from the web deletes the server entry, stops the local timer, and then starts
            // a copy at the original start time, so tracking carries on as if there had been no
            // pause.
            if (selectedOption == IdleOption.IGNORE)
            {
                await _userHandler.DeleteTimeEntry(runningEntry.id, ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));
                // The empty id marks the copy as a new entry to be started.
                var entryToStart = new TimeEntry(runningEntry) { id = string.Empty, EntryAction = EntryAction.START };
                await TimeTrackerViewModel.StopTimerAsync(new StopTimerConfig(true, null, true, false, null, null, null)
                { IgnoreStoppingAlreadyInProgress = true });
                var timerType = entryToStart.GetTimerType(ViewModelBase.IsBreakModeEnabled, _pomodoroBreakEntriesHandler);
                await TimeTrackerViewModel.StartTimerAsync(new StartTimerConfig(timerType,
                    timeEntryToStart: entryToStart, startTime: entryToStart.timeInterval.start));
            }
            else
            {
                await TimeTrackerViewModel.StopTimerAsync(new StopTimerConfig(true, null, true, false, null, null, null)
                {
                    IgnoreStoppingAlreadyInProgress = true
                });

                // The end becomes the start plus the trimmed duration, so a 09:00 start with 60
                // minutes running and 15 idle gives 09:45. It is sent formatted with invariant
                // culture and a literal Z suffix.
                runningEntry.timeInterval.end = runningEntry.timeInterval.start.Add(runningEntryDuration - currentIdleTime);
                await _userHandler.PutTimeEntryField(ViewModelBase.ActiveWorkspace?.id, runningEntry.id, "end",
                    new EndTimeRequest() { end = runningEntry.timeInterval.end.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) },
                    ViewModelBase.CreateDefaultApiConfigData());

                // DISCARD matches neither case, so the entry is only trimmed.
                switch (selectedOption)
                {
                    case IdleOption.DISCARD_CONTINUE:
                        await TimeTrackerViewModel.ContinueTimeEntryAsync(runningEntry.id);
                        break;
                    case IdleOption.ADD_IDLE_AS_NEW_ENTRY:
                        await AddIdleEntryAsync(runningEntry, currentIdleTime);
                        break;
                }

                // The list is refreshed for every option except IGNORE.
                await TimeTrackerViewModel.RefreshTimeEntriesListAsync();
            }
        }

        private async Task HandleIdleModalResultFromWebWhenContinueAsync(TimeEntry runningEntry, IdleOption selectedOption,
            TimeSpan runningEntryDuration, TimeSpan currentIdleTime)
        {
            // This path expects the modal to offer only DISCARD and ADD_IDLE_AS_NEW_ENTRY, so the
            // other two choices throw.
            if (selectedOption == IdleOption.IGNORE || selectedOption == IdleOption.DISCARD_CONTINUE)
                throw new Exception($"When continue entry from web, idle modal should have {nameof(IdleOption.DISCARD_CONTINUE)} and {nameof(IdleOption.IGNORE)} " +
                                    $"options disabled.");

            if (TimeTrackerViewModel.IsOffline) return;

            // The entry is trimmed as in the plain web path, but without stopping the local timer
            // first.
            runningEntry.timeInterval.end = runningEntry.timeInterval.start.Add(runningEntryDuration - currentIdleTime);
            await _userHandler.PutTimeEntryField(ViewModelBase.ActiveWorkspace?.id, runningEntry.id, "end",
                new EndTimeRequest() { end = runningEntry.timeInterval.end.Value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) },
                ViewModelBase.CreateDefaultApiConfigData());


            if (selectedOption == IdleOption.ADD_IDLE_AS_NEW_ENTRY) await AddIdleEntryAsync(runningEntry, currentIdleTime);

            await TimeTrackerViewModel.RefreshTimeEntriesListAsync();
            // The active entry is then reloaded from the server instead of being continued
            // locally.
            await TimeTrackerViewModel.FetchActiveEntryFromServerAndStartItAsync();
        }

        internal static List<IdleOption> GetEnabledIdleOptions(List<IdleOption> disabledOptions = null)
        {
            var idleOptionsEnabled = Enum.GetValues<IdleOption>().ToList();

            // Returns every enum value minus the disabled ones; a null or empty list returns all
            // options.
            return disabledOptions != null && disabledOptions.Count > 0 ? idleOptionsEnabled.Where(x => !disabledOptions.Contains(x)).ToList() : idleOptionsEnabled;
        }

        private static TimeEntry CreateIdleTimeEntry(TimeEntry originalTimeEntry, TimeSpan idleTime) //duplicates a TimeEntry but changes the start and end according to the idleTime,
                                                                                                    //so the idle time can be used as a different TimeEntry.
        {
            // An original entry ending at 09:45 with 15 minutes idle gives an idle entry from
            // 09:45 to 10:00 that carries the localized inactive-time description.
            var idleEntry = new TimeEntry(originalTimeEntry)
            {
                id = string.Empty,
                timeInterval = new TimeInterval
                {
                    start = originalTimeEntry.timeInterval.end.GetValueOrDefault(),
                    end = originalTimeEntry.timeInterval.end + idleTime
                },
                description = LocalizationStrings.IdleInactiveTime,
                EntryAction = EntryAction.MANUAL_ADD
            };
            return idleEntry;
        }

        private async Task AddIdleEntryAsync(TimeEntry originalEntry, TimeSpan idleTime)
        {
            var idleEntry = CreateIdleTimeEntry(originalEntry, idleTime);
            // Online, the entry is sent or queued for sending. Offline, it is only marked for
            // insertion and stored locally.
            if (!TimeTrackerViewModel.IsOffline)
            {
                await _timeEntryHandler.SendTimeEntryOrQueueOfflineAsync(new SendEntryConfig(idleEntry, _httpErrorHandler,
                    ViewModelBase.WithForceTimer));
                // If the send leaves the entry unsaved, the local upsert below is skipped.
                if (idleEntry.IsUnsaved()) return;
            }
            else
                idleEntry.SetSaveOperation(SaveOperation.INSERT);

            // Stored in the local data with the original entry's time zone.
            _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(idleEntry, ViewModelBase.CurrentApprovalPeriod, ViewModelBase.CurrentUser,
                originalEntry.GetEntryTimeZone(ViewModelBase.ActiveWorkspace?.workspaceSettings), true));
        } //Add idle time as a different entry.

        private void IdleTimer_Tick(object state) //timer callback: fires every second
        {
            var lastInputTime = WinIdleDetector.GetLastInputTime();
            var idleTime = WinIdleDetector.IdleTime();
            var minimumIdleTime = TimeSpan.FromMinutes(_settingsHandler.TimeTrackingSettings.IdleDetectionMinimum);
            // Idle time is reported in seconds and counts only once it reaches the minimum, which
            // is configured in minutes. On the first qualifying tick of a stretch, marked by a
            // changed last input, the whole idle duration is added at once; later ticks add one
            // second each. With a 5-minute minimum, IdleTime jumps by 300 s and then grows by 1 s
            // per tick. A new stretch adds on top of the existing IdleTime and does not replace
            // it.
            if (idleTime >= minimumIdleTime.TotalSeconds)
            {
                if (_lastInput != lastInputTime)
                {
                    _lastInput = lastInputTime;
                    IdleTime += TimeSpan.FromSeconds(idleTime);
                }
                else
                {
                    IdleTime += TimeSpan.FromSeconds(1);
                }
            }
        }
    }
}
