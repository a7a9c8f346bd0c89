using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.Interfaces
{
    /// <summary>
    /// Turns tracked windows into tracking items and sends the chosen ones to the server as time
    /// entries.
    /// </summary>
    public interface IAutoTrackerHandler
    {
        /// <summary>
        /// Raised for each item sent, with the number sent so far and the total.
        /// </summary>
        event Action<TrackingItem, int, int> OnItemSentToServer;
        /// <summary>
        /// Raised once the list is sent, with the items sent and the error message if any.
        /// </summary>
        event Action<List<TrackingItem>, string> OnItemsSentToServerFinished;

        Task AddToSendToServerListAndStartSendingAsync (IList<TrackingItem> trackingItems, List<TimeEntry> editedEntries, ITimeEntryHandler timeEntryHandler);
        bool CheckIfAppInstalledFromBrowser (TrackingItem trackingItem, string applicationName);
        bool CheckIfTrackingComesFromBrowser (string applicationName, TrackingItem trackingItem);
        TimeEntry CreateAddEntry (TrackingItem trackingItem);
        TimeEntry CreateMergeEntry (IList<TrackingItem> selectedItems);
        TrackingItem GetBrowserExtensionData (TrackingItem trackingItem);
        string GetEndTime (IList<TrackingItem> trackingItems);
        ObservableCollection<GroupedTrackingItem> GetGroupedEntries (ObservableCollection<TrackingItem> trackingItems, bool hideAddedItems);
        string GetNonBrowserAppDescription (TrackingItem trackingItem, string appTitle, string appName);
        string GetStartTime (IList<TrackingItem> trackingItems);
        string GetTotalTime (IList<TrackingItem> trackingItems, string zeroTimeString = "-");
        void HandleIdleTime (TrackingItem trackingItem);
        bool HasSameNameAndDescriptionAsLastTrackedItem (TrackingItem currentTrackingItem, TrackingItem lastTrackingItem);
        Task RemoveFromSendToServerListAsync (IList<TrackingItem> items);
        bool SameTitleDifferentWindow (IList<TrackingItem> trackingItems, string title);
    }
}
