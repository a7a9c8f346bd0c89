/*
 * Queues tracking items with their edited time entries and sends them one at a time in a
 * background loop. Online, each entry goes to the server; offline, it is marked as a local insert.
 * Either way it is upserted locally, and the handler raises a progress event per item and a finish
 * event per run. The pending, sent and entry lists, the run flag and the last error are shared
 * state, guarded by one static semaphore, and FinishSendingItemsToServer resets all of them. Other
 * members derive names and descriptions from window titles, build add and merge entries, group
 * items with usage percentages, format start, end and total times, collect search suggestions and
 * accumulate idle time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RenraNix.AutoTracker;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using Garlelio.Shared;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Config;
using Microsoft.Extensions.DependencyInjection;

namespace RenraNix.Handlers
{
    /// <summary>
    /// Every instance uses the same static semaphore, so the queue updates and send passes of all
    /// instances are serialized against each other.
    /// </summary>
    public class AutoTrackerHandler : IAutoTrackerHandler
    {
        // Static semaphore shared across all instances to guarantee cross-thread safety
        // for Task.Run pipeline operations (bulk add batches)
        private static readonly SemaphoreSlim _sendToServerSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set once in the constructor. _httpErrorHandler is the keyed bulk-add instance, and its
        /// LastErrorReponseData is read after a failed send to pick out a 400 response.
        /// </summary>
        private IHttpErrorHandler _httpErrorHandler;
        private ILocalDataHandler _localDataHandler;
        private ISettingsHandler _settingsHandler;

        /// <summary>
        /// Pending queue, sent in list order. The count of _itemsSentToServer is the index of the
        /// next item to send, so sent items stay here until the run finishes.
        /// </summary>
        private readonly List<TrackingItem> _itemsForSendingToServer;
        private readonly List<TrackingItem> _itemsSentToServer;
        /// <summary>
        /// Edited entries, matched to pending items through TrackingItemId; for each item, the
        /// first matching entry is the one sent.
        /// </summary>
        private readonly List<TimeEntry> _entriesForAdding;
        /// <summary>
        /// True while a background run exists. A second call that sees it only merges into the
        /// lists, and the running loop picks up the new items.
        /// </summary>
        private bool _sendingToServerStarted;

        /// <summary>
        /// Raised after each item is saved locally, with the item, the number sent so far and the
        /// current pending count, for example (item, 2, 5) for the second of five.
        /// </summary>
        public event Action<TrackingItem, int, int> OnItemSentToServer;
        /// <summary>
        /// Raised once per run with a copy of the sent items and the server message of a 400
        /// failure, or null.
        /// </summary>
        public event Action<List<TrackingItem>, string> OnItemsSentToServerFinished;
        /// <summary>
        /// Set only when a 400 response stops the run; read and cleared by
        /// FinishSendingItemsToServer.
        /// </summary>
        private string _sendATItemError;

        public AutoTrackerHandler([FromKeyedServices("BulkAddAutoTrackerHttpErrorHandler")] IHttpErrorHandler httpErrorHandler, 
            ILocalDataHandler localDataHandler, ISettingsHandler settingsHandler)
        {
            _httpErrorHandler = httpErrorHandler;
            _localDataHandler = localDataHandler;
            _settingsHandler = settingsHandler;

            _itemsForSendingToServer = new List<TrackingItem>();
            _itemsSentToServer = new List<TrackingItem>();
            _entriesForAdding = new List<TimeEntry>();
        }

        /// <summary>
        /// Merges the items and entries into the shared lists, then queues the send loop if no run
        /// is active. It returns without waiting for sending, so callers learn the results only
        /// through the two events.
        /// </summary>
        public async Task AddToSendToServerListAndStartSendingAsync(IList<TrackingItem> trackingItems, 
            List<TimeEntry> editedEntries, ITimeEntryHandler timeEntryHandler)
        {
            try
            {
                // Acquire async semaphore lock
                await _sendToServerSemaphore.WaitAsync().ConfigureAwait(false);

                // Thread-safety: Synchronize collection updates under the existing semaphore
                _itemsForSendingToServer.AddRangeIfNotExists(trackingItems, (t1, t2) => { return t1?.id == t2?.id; });
                // Duplicates are found by id, so an item or entry whose id is already queued is
                // skipped. Two null ids compare equal.
                _entriesForAdding.AddRangeIfNotExists(editedEntries, (te1, te2) => { return te1?.id == te2?.id; });
            }
            finally
            {
                // Release semaphore
                _sendToServerSemaphore.ReleaseSafe();
            }

            // A call made while a run is active stops here after merging; the loop still running
            // will send the new items.
            if (_sendingToServerStarted) return;

            _sendingToServerStarted = true;

            // The task isn't awaited. Each pass takes the semaphore on its own, so other calls can
            // add or remove items between two sends.
            Task.Run(async () =>
            {
                try
                {
                    // The loop runs while anything is pending; removals of entry-less items can
                    // empty the list and end it here.
                    while (_itemsForSendingToServer is not null && _itemsForSendingToServer.Count > 0)
                    {
                        try
                        {
                            await _sendToServerSemaphore.WaitAsync().ConfigureAwait(false);

                            // Ends the run once every queued item has been sent, for example 3
                            // queued and 3 sent. Returning here skips the Finish call after the
                            // loop, so the finish event fires once.
                            if (_itemsForSendingToServer.Count <= 0 || _itemsForSendingToServer.Count <= _itemsSentToServer.Count)
                            {
                                FinishSendingItemsToServer();
                                return;
                            }

                            // With queue A, B, C and only A sent, the index is 1 and B is taken.
                            var item = _itemsForSendingToServer[_itemsSentToServer.Count];
                            var entry = _entriesForAdding.FirstOrDefault(x => x.TrackingItemId == item.id);

                            // An item that no edited entry carries has nothing to send. As it is
                            // not sent yet, it can be taken off the pending list, and the next
                            // pass takes the item that moves up to the same index.
                            if (entry is null)
                            {
                                _itemsForSendingToServer.RemoveAt(_itemsSentToServer.Count);
                                continue;
                            }

                            // The entry is re-sent as a manual add with its id cleared, so it is
                            // saved as a new entry; the empty-id check below relies on this.
                            entry.EntryAction = EntryAction.MANUAL_ADD;
                            entry.id = null;

                            if (!ViewModelBase._isOffline)
                            {
                                // synced
                                var entryAdded = await timeEntryHandler.SendTimeEntryRequestAsync(
                                    new SendEntryConfig(entry, _httpErrorHandler, ViewModelBase.WithForceTimer)).ConfigureAwait(false);

                                // An empty result means the request failed. Only a 400 stops the
                                // run; other failures fall through, and the item is still saved
                                // locally and counted as sent.
                                if (string.IsNullOrWhiteSpace(entryAdded))
                                {
                                    var lastStatusCode = _httpErrorHandler.LastErrorReponseData?.StatusCode;
                                    if (lastStatusCode.HasValue && lastStatusCode.Value == HttpStatusCode.BadRequest)
                                    {
                                        // The failed item is counted before throwing, so it
                                        // appears in the sent list handed to
                                        // OnItemsSentToServerFinished along with the server
                                        // message.
                                        _itemsSentToServer.Add(item);
                                        _sendATItemError = _httpErrorHandler.LastErrorReponseData?.ServerMessage?.message;
                                        // The catch below looks for this message text to let only
                                        // this exception escape the loop.
                                        throw new InvalidOperationException($"Bulk add from AT failed for entry {_itemsSentToServer.Count}/{_itemsForSendingToServer.Count}.");
                                    }
                                }

                                // A 50 ms pause between requests, taken while the semaphore is
                                // still held, so no queue change happens during it.
                                await Task.Delay(50).ConfigureAwait(false);
                            }
                            else
                            {
                                // offline
                                entry.SetSaveOperation(SaveOperation.INSERT);
                                // Offline, the entry is marked for insert and its duration is
                                // recomputed before the local upsert below.
                                entry.UpdateDuration();
                            }

                            // critical wait here in case response is not yet ready; just give small delay and continue - otherwise it'll break the flow and add to unsynced
                            if (string.IsNullOrEmpty(entry.id))
                            {
                                // The id is still empty here. The loop waits 500 ms and then saves
                                // the entry anyway.
                                GarlelioLogger.AddWarning($"Bulk add from AT for item ({item?.Name}). Give small delay and continue");
                                await Task.Delay(500).ConfigureAwait(false);
                            }

                            // Every entry is upserted locally, online or offline, with the current
                            // approval period, user and time zone.
                            _localDataHandler.UpsertTimeEntry(new UpsertEntryConfig(entry, ViewModelBase.CurrentApprovalPeriod,
                                ViewModelBase.CurrentUser, timeZoneInfo: TimeZoneUtil.TimeZone));
                            // Counting the item moves the index on to the next pending item.
                            _itemsSentToServer.Add(item);
                            OnItemSentToServer?.Invoke(item, _itemsSentToServer.Count, _itemsForSendingToServer.Count);
                        }
                        catch (Exception e)
                        {
                            // Every other exception is logged and swallowed. The item was not
                            // counted, so the next pass takes the same index again.
                            GarlelioLogger.AddError(e);
                            // hack so we can exit gracefully and continue to FinishSendingItemsToServer() logic
                            if (e is InvalidOperationException && !string.IsNullOrWhiteSpace(e.Message) && e.Message.Contains("Bulk add from AT failed for entry"))
                            {
                                // Goes to the outer catch, which ends the run; the finally below
                                // releases the semaphore first.
                                throw;
                            }
                        }
                        finally
                        {
                            _sendToServerSemaphore.ReleaseSafe();
                        }
                    }

                    // Reached when the pending list empties, for example when every remaining item
                    // had no matching entry and was removed.
                    FinishSendingItemsToServer();
                }
                catch
                {
                    // Any exception that leaves the loop, including the 400 case, still ends the
                    // run and raises the finish event.
                    FinishSendingItemsToServer();
                }
            });
        }

        /// <summary>
        /// Ends a sending run: reports the items that were sent and the last server error, then
        /// empties the lists so the next call starts a new run.
        /// </summary>
        private void FinishSendingItemsToServer()
        {
            // The sent list is copied before the clears, so event handlers get a list the clears
            // don't touch.
            var sentItems = _itemsSentToServer.ToList();
            var error = _sendATItemError;

            _itemsForSendingToServer.Clear();
            _itemsSentToServer.Clear();
            _entriesForAdding.Clear();
            _sendATItemError = null;
            // Clearing the flag lets the next AddToSendToServerListAndStartSendingAsync call queue
            // a new loop.
            _sendingToServerStarted = false;

            OnItemsSentToServerFinished?.Invoke(sentItems, error);
        }

        /// <summary>
        /// True when the process name contains one of four browser markers. Contains is ordinal and
        /// case-sensitive, and trackingItem isn't read.
        /// </summary>
        public bool CheckIfAppInstalledFromBrowser(TrackingItem trackingItem, string applicationName)
        {
            if (string.IsNullOrWhiteSpace(applicationName))
                return false;

            return applicationName.Contains("chrome") ||
                   applicationName.Contains("msedge") ||
                   applicationName.Contains("firefox") ||
                   applicationName.Contains("brave");
        }

        /// <summary>
        /// Same four markers, checked in the order chrome, msedge, brave, firefox. The first match
        /// sets the browser type and display name, so a name holding two markers gets the earlier
        /// one.
        /// </summary>
        public bool CheckIfTrackingComesFromBrowser(string applicationName, TrackingItem trackingItem)
        {
            if (string.IsNullOrWhiteSpace(applicationName))
                return false;

            if (applicationName.Contains("chrome"))
            {
                trackingItem.Browser = BrowserType.CHROME;
                trackingItem.Name = "Google Chrome";
                return true;
            }
            if (applicationName.Contains("msedge"))
            {
                trackingItem.Browser = BrowserType.EDGE;
                trackingItem.Name = "Microsoft Edge";
                return true;
            }
            if (applicationName.Contains("brave"))
            {
                trackingItem.Browser = BrowserType.BRAVE;
                trackingItem.Name = "Brave";
                return true;
            }
            if (applicationName.Contains("firefox"))
            {
                trackingItem.Browser = BrowserType.FIREFOX;
                trackingItem.Name = "Mozilla Firefox";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a local entry from one item. It gets a generated offline id, the current user and
        /// active workspace, and the item's id as TrackingItemId, which the send loop uses to pair
        /// entries with items.
        /// </summary>
        public TimeEntry CreateAddEntry(TrackingItem trackingItem)
        {
            var entry = trackingItem.CreateTimeEntry();
            // The description is "Name - Description" unless Description is empty or "-": "Slack"
            // with "general" gives "Slack - general", and with "-" it gives just "Slack".
            entry.description = (!string.IsNullOrEmpty(trackingItem.Description)
                                 && !trackingItem.Description.Equals("-"))
                ? trackingItem.Name + " - " + trackingItem.Description
                : trackingItem.Name ?? "";
            entry.userId = ViewModelBase.CurrentUser.id;
            entry.workspaceId = ViewModelBase.ActiveWorkspace.id;
            entry.id = IdUtil.GenerateIdForNewOfflineEntry();
            entry.type = "REGULAR";
            entry.TrackingItemId = trackingItem.id;
            // The user's time zone is copied only when the entry has an interval and the user's
            // settings name a zone.
            if (entry.timeInterval is not null)
            {
                if (!string.IsNullOrEmpty(ViewModelBase.CurrentUser?.settings?.timeZone))
                {
                    entry.timeInterval.timeZone = ViewModelBase.CurrentUser.settings.timeZone;
                }
            }
            return entry;
        }

        /// <summary>
        /// Folds the selected items into one entry with a combined description and duration; an
        /// empty list gives null.
        /// </summary>
        public TimeEntry CreateMergeEntry(IList<TrackingItem> selectedItems)
        {
            if (selectedItems is not null && selectedItems.Count == 0) return null;

            // The set drops repeated descriptions, so two items that both give "Slack - general"
            // add one line.
            var mergedDescriptionSet = new HashSet<string>();
            foreach (var item in selectedItems)
            {
                // As in CreateAddEntry, an empty or placeholder Description uses only the app name.
                var mergedDescription = !string.IsNullOrEmpty(item.Description) && !item.Description.Equals("-")
                    ? item.Name + " - " + item.Description
                    : item.Name ?? "";

                mergedDescriptionSet.Add(mergedDescription);
            }

            // Each distinct description is followed by "; " and a newline, the last one included:
            // A and B give A, "; ", newline, B, "; ", newline.
            var mergedDescription1 =
                mergedDescriptionSet.Aggregate("",
                    (current, s) => current + s + "; " + Environment.NewLine);

            // The start is the earliest start, and the end is that start plus the summed
            // TotalTime, not the latest end, so gaps are left out. Items 09:00–09:10 and
            // 10:00–10:20 give 09:00–09:30. If no item has a start, DateTime.MinValue is used.
            DateTime? minStart = selectedItems.Min(i => i.Start);
            var mergedTotal = selectedItems.Aggregate(TimeSpan.Zero,
                (current, item) => current + item.TotalTime);
            var end = minStart.GetValueOrDefault().AddSeconds(mergedTotal.TotalSeconds);

            var mergedTrackingItem = new TrackingItem
            {
                Name = mergedDescription1,
                Start = minStart.GetValueOrDefault(), 
                End = end,
                TotalTime = mergedTotal
            };
            var entry = mergedTrackingItem.CreateTimeEntry();
            entry.userId = ViewModelBase.CurrentUser.id;
            entry.workspaceId = ViewModelBase.ActiveWorkspace.id;
            entry.type = "REGULAR";
            entry.description = mergedTrackingItem.Name;
            entry.id = IdUtil.GenerateIdForNewOfflineEntry();
            if (entry.timeInterval is not null)
            {
                if (!string.IsNullOrEmpty(ViewModelBase.CurrentUser?.settings?.timeZone))
                {
                    entry.timeInterval.timeZone = ViewModelBase.CurrentUser.settings.timeZone;
                }
            }
            return entry;
        }

        /// <summary>
        /// Latest End across the items, with a missing End counting as DateTime.MinValue, converted
        /// from UTC to the app time zone and formatted. An empty list gives "-".
        /// </summary>
        public string GetEndTime(IList<TrackingItem> trackingItems)
        {
            if (trackingItems is not null && trackingItems.Count == 0) return "-";

            var maxEnd = trackingItems.Max(x => x.End.GetValueOrDefault());
            var localEnd = TimeZoneUtil.ConvertFromUtc(maxEnd, TimeZoneUtil.TimeZone);
            return localEnd.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);
        }

        /// <summary>
        /// Builds one display row per group, with its total, item count, check state and share of
        /// the overall time. A null or empty input gives an empty collection.
        /// </summary>
        public ObservableCollection<GroupedTrackingItem> GetGroupedEntries(ObservableCollection<TrackingItem> trackingItems, bool hideAddedItems)
        {
            if (trackingItems is null) return new ObservableCollection<GroupedTrackingItem>();
            if (trackingItems.Count <= 0) return new ObservableCollection<GroupedTrackingItem>();

            // With hideAddedItems, items that already have an entry are left out of the groups and
            // of the overall total.
            var itemsToGroup = hideAddedItems ? trackingItems.Where(x => !x.IsEntryCreated).ToList() : trackingItems.ToList();
            IEnumerable<IGrouping<string, TrackingItem>> groupedTrackingItems;
            // The key is the name plus description when the setting is on; otherwise it is the app
            // name alone.
            if (_settingsHandler.AutoTrackerSettings.GroupByAppAndDescription)
            {
                groupedTrackingItems = itemsToGroup.GroupBy(x => x.NameAndDescription);
            }
            else
            {
                var groups = new List<IGrouping<string, TrackingItem>>();
                groups.AddRange(itemsToGroup.GroupBy(x => x.Name));
                groupedTrackingItems = new JoinedCollection<IGrouping<string, TrackingItem>>(groups);
            }

            // Groups come in the order GroupBy yields them, which follows each key's first
            // appearance. The total computed below, over every kept item, is the denominator for
            // each group's Use.
            var groupedCollection = new ObservableCollection<GroupedTrackingItem>();

            // Calculate total tracking item time
            var totalTime = DateTimeUtil.GetTotalTimeFromTrackingItems(itemsToGroup);

            // Group tracking items
            foreach (var grouping in groupedTrackingItems)
            {
                GetTotalAndSelectedItemsCount(grouping, out var totalItems, out var selectedItems);

                // Icon, app and description come from the group's first item, so a name-only group
                // shows only the first item's description.
                var groupedTrackingItem = new GroupedTrackingItem
                {
                    id = IdUtil.GenerateId(),
                    AppIcon = grouping.FirstOrDefault()?.AppIcon,
                    App = grouping.FirstOrDefault()?.Name,
                    Description = grouping.FirstOrDefault()?.Description,
                    Total = DateTimeUtil.GetTotalTimeFromTrackingItems(grouping),
                    TotalNumberOfItems = totalItems
                };

                // Three of three checked gives true and one of three gives null. With none
                // checked, CheckedState keeps the default GroupedTrackingItem gives it.
                if (selectedItems > 0)
                    groupedTrackingItem.CheckedState = selectedItems == totalItems ? true : null;

                groupedTrackingItem.Use = GetUsePercentage(groupedTrackingItem.Total, totalTime,
                    CultureInfo.CurrentCulture);

                groupedCollection.Add(groupedTrackingItem);
            }

            return groupedCollection;
        }

        /// <summary>
        /// Derives a description from a window title by removing a known name and separator
        /// characters; "-" is returned when nothing is left.
        /// </summary>
        public string GetNonBrowserAppDescription(TrackingItem trackingItem, string appTitle, string appName)
        {
            string desc;
            // Example: Title is "note.md - RenraNix Client - Visual Studio Code", remove tracking item name and app name from it
            if (!string.IsNullOrEmpty(appTitle) && !string.IsNullOrEmpty(trackingItem.Name) && appTitle.Contains(trackingItem.Name))
            {
                // Every "-" is removed, including ones inside words. Title "my-note.md - Editor"
                // with name "Editor" becomes "mynote.md".
                desc = appTitle
                            .Replace(trackingItem.Name, string.Empty)
                            .Replace("-", string.Empty)
                            .Trim();
            }
            // Title is split by "-" or " • ". Try to use that for description extraction.
            // Ex. " • Garlelio…".
            else
            {
                // Without a usable title or app name, only the two lengths are logged, and "-" is
                // returned.
                if (string.IsNullOrWhiteSpace(appTitle)
                    || string.IsNullOrWhiteSpace(appName))
                {
                    GarlelioLogger.AddInfo($"GetNonBrowserAppDescription: appTitle: {appTitle?.Length}; appName: {appName?.Length}");
                    return "-";
                }

                desc = appTitle
                    .Replace(appName, string.Empty)
                    .Replace("-", string.Empty)
                    .Replace("•", string.Empty)
                    .Trim();
            }

            return string.IsNullOrWhiteSpace(desc) ? "-" : desc;
        }

        /// <summary>
        /// Mirror of GetEndTime: earliest Start, with a missing Start as DateTime.MinValue, in
        /// local time; an empty list gives "-".
        /// </summary>
        public string GetStartTime(IList<TrackingItem> trackingItems)
        {
            if (trackingItems is not null && trackingItems.Count == 0) return "-";

            var minStart = trackingItems.Min(x => x.Start.GetValueOrDefault());
            var localStart = TimeZoneUtil.ConvertFromUtc(minStart, TimeZoneUtil.TimeZone);
            return localStart.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture);
        }

        /// <summary>
        /// The formatting and the zero case are left to the extension method; zeroTimeString is
        /// passed through unchanged.
        /// </summary>
        public string GetTotalTime(IList<TrackingItem> trackingItems, string zeroTimeString = "-")
        {
            return trackingItems.GetDayTotalForTrackingItemsAsFormattedString(
                ViewModelBase.DurationFormat, ViewModelBase.NumberFormat, LocalizationStrings.Minute, 
                LocalizationStrings.Second, zeroTimeString);
        }

        /// <summary>
        /// Splits a browser tab title into name and description around the first "-". "GitHub -
        /// Pull requests - Browser" gives Name "GitHub" and Description "Pull requests - Browser".
        /// A title with no "-" becomes the name, and an empty title leaves the item unchanged.
        /// </summary>
        public TrackingItem GetBrowserExtensionData(TrackingItem trackingItem)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(trackingItem.AppTitle))
                    return trackingItem;

                if (!trackingItem.AppTitle.Contains('-'))
                {
                    trackingItem.Name = trackingItem.AppTitle;
                    return trackingItem;
                }

                var arr = trackingItem.AppTitle.Split('-');
                if (arr.Length == 0) return  trackingItem;
                trackingItem.Name = arr[0].Trim();
                trackingItem.Description = trackingItem.AppTitle.Replace(arr[0].TrimEnd() + " - ", string.Empty);

                return trackingItem;
            }
            catch (Exception e)
            {
                // Errors are logged, and the item is returned with whatever fields were already
                // set.
                GarlelioLogger.AddError(e);
                return trackingItem;
            }
        }

        /// <summary>
        /// Takes unsent items off the pending queue by id. Sent items stay, because their count is
        /// the send loop's index into the queue.
        /// </summary>
        public async Task RemoveFromSendToServerListAsync(IList<TrackingItem> items)
        {
            try
            {
                await _sendToServerSemaphore.WaitAsync().ConfigureAwait(false);

                if (_itemsForSendingToServer is null || _itemsForSendingToServer.Count <= 0)
                {
                    return;
                }

                for (var i = 0; i < items.Count; i++)
                {
                    var sentItemsContainsItem = _itemsSentToServer.Any(x => x.id == items[i].id);
                    if (!sentItemsContainsItem)
                    {
                        _itemsForSendingToServer.RemoveAll(x => x.id == items[i].id);
                    }
                }
            }
            finally
            {
                _sendToServerSemaphore.ReleaseSafe();
            }
        }

        /// <summary>
        /// True when the last active item's title equals the given title under StringUtil.AreEqual;
        /// a null list or no active item gives false.
        /// </summary>
        public bool SameTitleDifferentWindow(IList<TrackingItem> trackingItems, string title)
        {
            if (trackingItems is null) return false;
            var lastItem = trackingItems.LastOrDefault(i => i.IsActive);
            return lastItem is not null && StringUtil.AreEqual(lastItem.AppTitle, title);
        }

        /// <summary>
        /// Both Name and Description must match, and either item being null gives false.
        /// </summary>
        public bool HasSameNameAndDescriptionAsLastTrackedItem(TrackingItem currentTrackingItem, TrackingItem lastTrackingItem)
        {
            if (lastTrackingItem is null || currentTrackingItem is null) return false;
            // Description and Name are compared with Equals; a null value on the current item
            // gives false.
            return currentTrackingItem.Description?.Equals(lastTrackingItem.Description) == true && currentTrackingItem.Name?.Equals(lastTrackingItem.Name) == true;
        }

        /// <summary>
        /// Trims two kinds of title. A title with "Garlelio" and "sec" or "min" loses everything up
        /// to and including the first "•", so "1 min • Garlelio" becomes "Garlelio". A "Pumble"
        /// title with "|" keeps only the text before the first "|". Errors return the title as
        /// given.
        /// </summary>
        public static string RemoveStopwatchFromGarlelioTitle(string windowTitle)
        {
            try
            {
                if (windowTitle.Contains("Garlelio"))
                {
                    if (windowTitle.Contains("sec") || windowTitle.Contains("min"))
                    {
                        // Without a "•" the index is -1, and the whole title is returned, trimmed.
                        var index = windowTitle.IndexOf('•');
                        return windowTitle.Substring(index + 1, windowTitle.Length - index - 1).Trim();
                    }
                }

                if (windowTitle.Contains("Pumble") && windowTitle.Contains("|"))
                {
                    var split = windowTitle.Split('|');
                    return split[0].Trim();
                }

                return windowTitle;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return windowTitle;
            }
        }

        /// <summary>
        /// If the system's last input time differs from the one stored on the item, the new time is
        /// stored and WinIdleDetector's idle value is added. Otherwise IdleSeconds grows by 1. An
        /// int.MinValue idle value counts as 0.
        /// </summary>
        public void HandleIdleTime(TrackingItem trackingItem)
        {
            var lastInputTime = WinIdleDetector.GetLastInputTime();
            var idleTime = WinIdleDetector.IdleTime();
            if (idleTime == int.MinValue) idleTime = 0;

            if (trackingItem.LastInput != lastInputTime)
            {
                trackingItem.LastInput = lastInputTime;
                trackingItem.IdleSeconds += idleTime;
            }
            else
                trackingItem.IdleSeconds += 1;
        }

        /// <summary>
        /// Gathers distinct names, descriptions and URLs that contain the search text, ignoring
        /// case. Merging into hs lists a value once even if it matches in two fields.
        /// </summary>
        internal static List<string> GetAutoTrackerItemsSearchSuggestions(
            IEnumerable<TrackingItem> filteredItems, string searchText)
        {
            var hs = new HashSet<string>();
            var namesHs = new HashSet<string>();
            var descriptionHs = new HashSet<string>();
            var urlHs = new HashSet<string>();
            foreach (var item in filteredItems)
            {
                if (!string.IsNullOrEmpty(item.Name) 
                    && item.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                {
                    namesHs.Add(item.Name);
                }

                if (!string.IsNullOrEmpty(item.Description) 
                    && item.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                {
                    descriptionHs.Add(item.Description);
                }

                if (!string.IsNullOrEmpty(item.Url) 
                    && item.Url.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                {
                    urlHs.Add(item.Url);
                }
            }

            foreach (var name in namesHs)
            {
                hs.Add(name);
            }

            foreach (var desc in descriptionHs)
            {
                hs.Add(desc);
            }

            foreach (var url in urlHs)
            {
                hs.Add(url);
            }
            return hs.ToList();
        }

        /// <summary>
        /// The group's share of the total, formatted as a percentage with one decimal. For example,
        /// 30 minutes of 2 hours is 0.25, shown as 25.0% or the culture's equivalent. A zero total
        /// yields NaN or infinity and is shown as zero.
        /// </summary>
        internal static string GetUsePercentage(TimeSpan groupedTrackingItemTotal, TimeSpan dayTotal, CultureInfo currentCulture)
        {
            try
            {
                var result = groupedTrackingItemTotal / dayTotal;
                return double.IsNaN(result) || double.IsInfinity(result) ? 0.ToString("P01", currentCulture)
                    : result.ToString("P01", currentCulture);
            }
            catch
            {
                return 0.ToString("P01", currentCulture);
            }
        }

        /// <summary>
        /// Counts all items in the group and those whose CheckedState is true.
        /// </summary>
        internal static void GetTotalAndSelectedItemsCount(IGrouping<string, TrackingItem> grouping,
            out int totalItems, out int selectedItems)
        {
            totalItems = 0;
            selectedItems = 0;
            foreach (var item in grouping)
            {
                totalItems++;
                // A null CheckedState counts as unchecked.
                if(item.CheckedState.GetValueOrDefault()) selectedItems++;
            }
        }
    }
}
