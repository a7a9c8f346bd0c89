/*
 * Contract for stored auto-tracker TrackingItems: single and batch deletes, save, update, count, a
 * full async read, date queries in the app time zone, splitting items that span several days, and
 * cleanup of old items.
 */
using Garlelio.Shared.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IAutoTrackerDataBaseHandler
   {
      void DeleteTrackingItem(TrackingItem trackingItem);
      Task DeleteTrackingItemsAsync(IEnumerable<TrackingItem> trackingItems);
      /// <summary>
      /// hideAddedItems and searchFilter are optional and null when omitted; the date is given
      /// already in appTimeZone.
      /// </summary>
      List<TrackingItem> GetTrackingItemsForSelectedDate(DateTime dateInAppTimeZone, TimeZoneInfo appTimeZone, bool? hideAddedItems = null, string searchFilter = null);
      void SaveTrackingItem(TrackingItem trackingItem);
      void UpdateTrackingItem(TrackingItem trackingItem);
      void DeleteAllTrackingItems();
      Task<List<TrackingItem>> GetAllTrackingItemsAsync();
      int TrackingItemsCount();

      TrackingItem SplitMultiDayItem(TrackingItem trackingItem, TimeZoneInfo appTimeZone);
      void CleanOldTrackingItems();
   }
}
