using System;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Services;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Toolkit.Uwp.Notifications;

namespace RenraNix.Reminders
{
    /// <summary>
    /// The in-app reminder while the desktop app runs: the timing loop lives in
    /// ReminderServiceBase, and the toast's buttons come back through ToastNotificationHandler.
    /// </summary>
    public class ReminderService : ReminderServiceBase
    {
        private readonly ITimeTrackerViewModel _timeTrackerViewModel;

        public ReminderService(ITimeTrackerViewModel timeTrackerViewModel, ISettingsHandler settingsHandler, ILocalDataHandler localDataHandler) : base(settingsHandler, localDataHandler)
        {
            _timeTrackerViewModel = timeTrackerViewModel;
        }

        /// <summary>
        /// Reminds only while no timer runs.
        /// </summary>
        protected override Task<bool> CanCheckReminderAsync() =>
            Task.FromResult(!_timeTrackerViewModel.IsStarted);

        /// <summary>
        /// The add-missing-time button appears only when manual entry is enabled; both variants
        /// offer Start timer.
        /// </summary>
        protected override void ShowToastNotification(int minutesPassed)
        {
            var toast = new ToastContentBuilder()
                .AddText(LocalizationStrings.GarlelioReminders, hintMaxLines: 1)
                .AddText(StringUtil.GetXMinutesPassedSinceLastActivity(LocalizationStrings.XMinutesPassedSinceLastActivity, minutesPassed))
                .AddCustomTimeStamp(DateTime.Now)
                .AddButton(new ToastButton()
                    .SetContent(LocalizationStrings.StartTimer)
                    .AddArgument("action", "startTimer"));

            if (ViewModelBase.ManualEnabled)
            {
                toast.AddButton(new ToastButton()
                    .SetContent(LocalizationStrings.AddMissingTime)
                    .AddArgument("action", "addMissingTime"));
            }

            // A new reminder replaces the previous one instead of stacking.
            toast.Show(t => t.Tag = "renranix_reminders");
            GarlelioLogger.AddInfo("Reminder notification displayed.");
        }
    }
}
