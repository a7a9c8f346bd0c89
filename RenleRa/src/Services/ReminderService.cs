/*
 * Supplies the Windows-specific parts of the reminder cycle by overriding two members of
 * ReminderServiceBase: the check that decides whether a reminder may be shown, and the toast
 * notification itself. The check consults the settings and the shared reminder handler, and it
 * resynchronizes the handler's timer state against the API when the two disagree. It reports true
 * only when no timer is running. Buttons on the toast carry action arguments that the background
 * service later turns into a launch of the desktop app.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Services;
using RenleRa.Handlers;
using RenleRa.Localization;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Diagnostics;

namespace RenleRa.Services
{
    public class ReminderService : ReminderServiceBase
    {

        private readonly IReminderServiceHandler _reminderServiceHandler;

        public ReminderService(IReminderServiceHandler reminderServiceHandler, ISettingsHandler settingsHandler, ILocalDataHandler localDataHandler) : base(settingsHandler, localDataHandler)
        {
            _reminderServiceHandler = reminderServiceHandler;
        }

        protected override async Task<bool> CanCheckReminderAsync()
        {
            // With reminders switched off, or with a RenraNix process already running, this
            // service has nothing to do and ends its own process.
            if (!_settingsHandler.TimeTrackingSettings.IsReminderOn ||
                ProcessUtil.ProcessExists("RenraNix"))
            {
                Process.GetCurrentProcess().Kill();
                return false;
            }

            // Self-healing: Sync IsTimerStarted with actual API state in case WebSocket updates were missed
            try
            {
                var actualIsTimerStarted = await _reminderServiceHandler.IsThereAnyActiveEntryAsync();
                // When the API answer differs from the cached flag, the handler is fully
                // re-initialized rather than just having the flag set.
                if (actualIsTimerStarted != _reminderServiceHandler.IsTimerStarted)
                {
                    GarlelioLogger.AddDebug($"Self-healing: Synced IsTimerStarted to {actualIsTimerStarted} (WebSocket state was out of sync). Re-initializing handler...");
                    await _reminderServiceHandler.InitializeAsync();
                }
            }
            catch (Exception ex)
            {
                // A failed check is only logged, and the decision then falls back to the handler's
                // current IsTimerStarted value.
                GarlelioLogger.AddError(ex, "ReminderService self-healing check failed.");
            }

            // True means no timer is running, so a reminder may be shown.
            return !_reminderServiceHandler.IsTimerStarted;
        }

        protected override void ShowToastNotification(int minutesPassed)
        {
            // Both toasts share the title, the elapsed-minutes text, the timestamp and the Start
            // timer button; only manual mode adds the Add missing time button. The fixed tag means
            // a new reminder replaces an earlier one with the same tag instead of stacking.
            if (_reminderServiceHandler.IsManualEnabled)
            {
                new ToastContentBuilder()
                .AddText(LocalizationStrings.GarlelioReminders, hintMaxLines: 1)
                .AddText(StringUtil.GetXMinutesPassedSinceLastActivity(LocalizationStrings.XMinutesPassedSinceLastActivity, minutesPassed))
                .AddCustomTimeStamp(DateTime.Now)
                .AddButton(new ToastButton()
                .SetContent(LocalizationStrings.StartTimer)
                .AddArgument("action", "startTimer"))
                .AddButton(new ToastButton()
                .SetContent(LocalizationStrings.AddMissingTime)
                .AddArgument("action", "addMissingTime"))
                .Show(toast =>
                {
                    toast.Tag = "renranix_reminders";
                });
                GarlelioLogger.AddInfo($"Reminder notification displayed.");
            }
            else
            {
                new ToastContentBuilder()
                .AddText(LocalizationStrings.GarlelioReminders, hintMaxLines: 1)
                .AddText(StringUtil.GetXMinutesPassedSinceLastActivity(LocalizationStrings.XMinutesPassedSinceLastActivity, minutesPassed))
                .AddCustomTimeStamp(DateTime.Now)
                .AddButton(new ToastButton()
                .SetContent(LocalizationStrings.StartTimer)
                .AddArgument("action", "startTimer"))
                .Show(toast =>
                {
                    toast.Tag = "renranix_reminders";
                });
                GarlelioLogger.AddInfo($"Reminder notification displayed. Only start timer option since Manual mode is disabled.");
            }
        }
    }
}
