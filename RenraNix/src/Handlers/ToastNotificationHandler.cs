/*
 * Turns activations of Windows toast notifications into timer actions on the time tracker view
 * model. HandleToastNotificationAsync marshals onto the application dispatcher and waits for
 * startup to finish. It then matches the activation argument exactly against six action strings
 * and calls the matching handler; any other argument does nothing. Each handler waits for startup
 * itself as well and logs and swallows its exceptions, so it can also be called directly. The
 * break, pomodoro and continue actions stop the running timer first and start the next one only
 * from the stop callback, and only when the stop reported success.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RenraNix.Handlers;

public class ToastNotificationHandler : IToastNotificationHandler
{
    private readonly ITimeTrackerViewModel timeTrackerViewModel;
    private readonly IDetailsWindowHandler detailsWindowHandler;
    private readonly ISettingsHandler settingsHandler;
    private readonly ILocalDataHandler dataHandler;
    private readonly IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandlers;
    private readonly IDispatcherWrapper dispatcherWrapper;

    public ToastNotificationHandler(ITimeTrackerViewModel timeTrackerViewModel, IDetailsWindowHandler detailsWindowHandler, ISettingsHandler settingsHandler, ILocalDataHandler dataHandler, IPomodoroBreakEntriesHandler pomodoroBreakEntriesHandlers, IDispatcherWrapper dispatcherWrapper)
    {
        this.timeTrackerViewModel = timeTrackerViewModel;
        this.detailsWindowHandler = detailsWindowHandler;
        this.settingsHandler = settingsHandler;
        this.dataHandler = dataHandler;
        this.pomodoroBreakEntriesHandlers = pomodoroBreakEntriesHandlers;
        this.dispatcherWrapper = dispatcherWrapper;
    }

    /// <summary>
    /// Polls every 300 ms for at most 50 tries (about 15 seconds) while AppStartingUp is true.
    /// Returns true only if the view model exists and has finished starting, and false at once when
    /// it is null. With ConfigureAwait(false), continuations after the delay are not tied to the
    /// caller's context.
    /// </summary>
    private async Task<bool> WaitForViewModelLoadedAsync()
    {
        for (var timeoutTries = 50; timeTrackerViewModel != null && timeTrackerViewModel.AppStartingUp && timeoutTries > 0; timeoutTries--)
        {
            await Task.Delay(300).ConfigureAwait(false);
        }

        return timeTrackerViewModel?.AppStartingUp == false;
    }

    public async Task AddMissingTimerToastButtonAsync()
    {
        try
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            // Adding missing time makes no sense while a timer runs, and the flow needs the time
            // tracker window to exist.
            if (timeTrackerViewModel.IsStarted || GarlelioWindow.TimeTrackerWindow == null)
            {
                return;
            }

            // Manual mode is set first so the duration text below goes to the manual duration
            // field.
            timeTrackerViewModel.SetTrackingMode(TimeTrackingMode.MANUAL);

            await dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, async () =>
            {
                // The missing span is the reminder interval; with RemindMeEveryXMinutes = 30 it is
                // 0:30:00.
                var timeSpan = new TimeSpan(0, settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes, 0);

                timeTrackerViewModel.ManualModeDurationTime = DateTimeUtil.FormatTimeSpan(timeSpan, ViewModelBase.DurationFormat, ViewModelBase.NumberFormat, ":", "", "", "", true);
                // Validates the duration text just written, so the picker treats it as entered
                // input.
                timeTrackerViewModel.DurationTimePickerHandler.ValidateInputAsValidDateTime(TimePickerInput.DURATION);

                // The new entry takes the current description, and its start is moved back by the
                // interval from the value a new TimeEntry begins with. With 30 minutes, a 10:00
                // start becomes 09:30 with a 30-minute duration.
                var timeEntry = new TimeEntry { description = timeTrackerViewModel.TimeEntryDescription };
                timeEntry.timeInterval.start = timeEntry.timeInterval.start.AddMinutes(-settingsHandler.TimeTrackingSettings.RemindMeEveryXMinutes);
                timeEntry.SetDuration(timeSpan);

                // The entry is not saved here; the details window for a new entry receives it.
                await detailsWindowHandler.HandleDetailsWindowForNewEntryAsync(timeEntry);
            });
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    public async Task HandleToastNotificationAsync(ToastNotificationActivatedEventArgsCompat args)
    {
        await dispatcherWrapper.InvokeAsync(System.Windows.Application.Current, async () =>
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            // Logged before dispatch, so unknown arguments still leave a trace.
            GarlelioLogger.AddDebug("Toast notification received:" + args?.Argument + ".");

            switch (args.Argument)
            {
                case "action=startTimer":
                    await StartTimerToastButtonAsync();
                    break;
                case "action=addMissingTime":
                    await AddMissingTimerToastButtonAsync();
                    break;
                case "action=stopTimer":
                    await StopTimerToastButtonAsync();
                    break;
                case "action=startBreak":
                    await StartBreakTimerToastButtonAsync();
                    break;
                case "action=startPomodoroTimer":
                    await StartPomodoroTimerToastButtonAsync();
                    break;
                case "action=continueLast":
                    await ContinueLastToastButtonAsync();
                    break;
            }
        });
    }

    public async Task StartTimerToastButtonAsync()
    {
        try
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            // A toast start while a timer already runs is ignored rather than stopping or
            // restarting it.
            if (timeTrackerViewModel.IsStarted)
            {
                return;
            }

            // The window is restored before the timer starts, the opposite order from the
            // stop-callback handlers.
            await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
            await timeTrackerViewModel.StartTimerAsync(new StartTimerConfig(TimerType.REGULAR, true, null, null, true, true, null, null));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private async Task ContinueLastToastButtonAsync()
    {
        try
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            // The last-used entry id from workspace settings is looked up in the cached entries. A
            // missing id or an id not in the list gives null, which later falls back to a fresh
            // regular timer.
            TimeEntry lastEntryFromList = string.IsNullOrWhiteSpace(settingsHandler?.LocalWorkspaceSettings?.LastUsedEntry)
                ? null
                : dataHandler.DataContainer?.Data?.timeEntriesList?.FirstOrDefault(x => x.id != null && x.id.Equals(settingsHandler.LocalWorkspaceSettings.LastUsedEntry));

            // Stops any running timer, offering only the discard and ignore idle options. The
            // continuation below runs in the stop callback, so the new timer starts only after the
            // stop completes.
            await timeTrackerViewModel.StopTimerAsync(new StopTimerConfig(
                false,
                null,
                false,
                true,
                new List<IdleOption> { IdleOption.DISCARD, IdleOption.IGNORE },
                null,
                async stopTimerResult =>
                {
                    if (!stopTimerResult.IsSuccess)
                    {
                        return;
                    }

                    // With no last entry to copy, starts the same regular timer as the start
                    // button.
                    if (lastEntryFromList == null)
                    {
                        await timeTrackerViewModel.StartTimerAsync(new StartTimerConfig(TimerType.REGULAR, true, null, null, true, true, null, null));
                    }
                    else
                    {
                        // The copy gets an empty id and MANUAL_ADD so it is treated as a new entry
                        // instead of overwriting the one it was copied from.
                        var newEntryToSave = new TimeEntry(lastEntryFromList)
                        {
                            id = string.Empty,
                            EntryAction = EntryAction.MANUAL_ADD
                        };

                        // The timer type comes from the copied entry, the current break mode and
                        // the pomodoro break entries, so the restart matches the kind of entry
                        // being continued.
                        var timerTypeForNewEntry = newEntryToSave.GetTimerType(ViewModelBase.IsBreakModeEnabled, pomodoroBreakEntriesHandlers);

                        await timeTrackerViewModel.StartTimerAsync(new StartTimerConfig(timerTypeForNewEntry, false, newEntryToSave, null, false, false, null, null));
                    }

                    // Restored after the timer starts, and only when the stop succeeded.
                    await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
                }));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private async Task StartBreakTimerToastButtonAsync()
    {
        try
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            await timeTrackerViewModel.StopTimerAsync(new StopTimerConfig(
                false,
                null,
                false,
                true,
                new List<IdleOption> { IdleOption.DISCARD, IdleOption.IGNORE },
                null,
                async stopTimerResult =>
                {
                    if (!stopTimerResult.IsSuccess)
                    {
                        return;
                    }

                    // After a successful stop, starts a break-type timer.
                    await timeTrackerViewModel.StartTimerAsync(new StartTimerConfig(TimerType.BREAK, true, null, null, false, false, null, null));
                    await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
                }));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private async Task StartPomodoroTimerToastButtonAsync()
    {
        try
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            // Unlike the break and continue actions, passes no idle options to the stop.
            await timeTrackerViewModel.StopTimerAsync(new StopTimerConfig(
                false,
                null,
                false,
                true,
                null,
                null,
                async stopTimerResult =>
                {
                    if (!stopTimerResult.IsSuccess)
                    {
                        return;
                    }

                    // Starts a REGULAR timer with the same config the start button uses.
                    await timeTrackerViewModel.StartTimerAsync(new StartTimerConfig(TimerType.REGULAR, true, null, null, true, true, null, null));
                    await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
                }));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }

    private async Task StopTimerToastButtonAsync()
    {
        try
        {
            if (!await WaitForViewModelLoadedAsync())
            {
                return;
            }

            await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
            // Stops without a callback, so nothing else runs after the stop.
            await timeTrackerViewModel.StopTimerAsync(new StopTimerConfig(false, null, false, true, null, null, null));
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddError(ex);
        }
    }
}
