/*
 * Declares the auto-tracker view model. It exposes flat and grouped tracking items, two grid
 * handlers and an add-entry command. A search date comes with events for new items and date
 * changes. It also has start, stop and refresh calls.
 */
using RenraNix.Controls.CustomDataGrid.Handlers;
using RenraNix.Helpers;

using Garlelio.Shared.Model;


using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RenraNix.ViewModels.Interfaces
{
    public interface IAutoTrackerViewModel : IViewModelBase
    {
        event Action<TrackingItem> NewTrackingItemAdded;
        /// <summary>
        /// Passes a DateTime together with a list of tracking items.
        /// </summary>
        event Action<DateTime, IList<TrackingItem>> SearchDateChanged;

        ICommand AddEntryCommand { get; }
        AtEntriesGridHandler AtEntriesGridHandler { get; set; }
        ObservableCollection<GroupedTrackingItem> GroupedTrackingItems { get; set; }
        GroupViewGridHandler GroupViewGridHandler { get; set; }

        bool IsStarted { get; }

        DateTime SearchDate { get; set; }
        int TotalTrackingItemsCountForSelectedDate { get; }
        /// <summary>
        /// Uses ConcurrentObservableCollection rather than the ObservableCollection used for
        /// grouped items.
        /// </summary>
        ConcurrentObservableCollection<TrackingItem> TrackingItems { get; set; }

        void RefreshMidnightSplitTimer ();

        void RefreshOptionsBar ();
        void RefreshTimeFormat ();

        /// <summary>
        /// refreshAll defaults to true.
        /// </summary>
        void SetSearchDate (DateTime date, bool refreshAll = true);
        void StartTracking ();
        /// <summary>
        /// Takes a flag for whether the stop comes from sleep or lock.
        /// </summary>
        void StopTracking (bool isSleepOrLock);
    }
}
