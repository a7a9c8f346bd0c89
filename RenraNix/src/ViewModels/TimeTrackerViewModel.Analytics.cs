/*
 * Declares synchronization objects shared by every instance of the view model, and records a fixed
 * analytics event when a time entry is continued.
 */
using System.Threading;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.ViewModels
{
    public partial class TimeTrackerViewModel : ViewModelBase, ITimeTrackerViewModel, IAccountSettingsChangedListener
    {
        /// <summary>
        /// Each semaphore starts and caps at one free slot, so it admits a single holder at a time.
        /// Being static, one holder blocks every instance.
        /// </summary>
        private static readonly SemaphoreSlim _isOfflineSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _networkChangeSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _pcWakeUpSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _socketMessageSemaphore = new SemaphoreSlim(1, 1);
        private static readonly SemaphoreSlim _syncSemaphore = new SemaphoreSlim(1, 1);
        private static readonly Lock _updateDataManagerLock = new();

        private void SaveContinueTimeEntryAnalytics()
        {
            // All three arguments are constant strings, so every call records the same event.
            _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Tracker", "Continue Time Entry", "Time Entry > Continue");
        }
    }
}
