/*
 * Splits a time entry into two pieces at a given moment and can undo that split, taking one of
 * three paths by the entry's state. Entries with missing required fields are split only in local
 * storage and kept as error entries, entries online are split by the server through the user
 * handler, and entries offline are split locally with save operations set for later sync.
 * SplitTimeEntryAsync wraps the pieces and the original in SplitEventArgs, which UndoSplitAsync
 * takes back to restore the original. TimeTrackerViewModel must be set before an entry with all
 * required fields is split or its split undone, because those paths read its IsOffline flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System.Threading.Tasks;
using Garlelio.Shared.Enums;

namespace RenraNix.Handlers
{
    public class SplitEntryHandler : RenraNixHandlerBase, ISplitEntryHandler, ITimeTrackerViewModelAware
    {
        private readonly ILocalDataHandler _localDataHandler;
        private readonly ITimeEntryHandler _timeEntryHandler;
        private readonly ICustomFieldsHandler _customFieldsHandler;
        private readonly IHttpErrorHandler _httpErrorHandler;

        public SplitEntryHandler(
            IUserHandler userHandler,
            ILocalDataHandler localDataHandler,
            ITimeEntryHandler timeEntryHandler,
            ICustomFieldsHandler customFieldsHandler,
            IHttpErrorHandler httpErrorHandler) : base(userHandler)
        {
            _localDataHandler = localDataHandler;
            _timeEntryHandler = timeEntryHandler;
            _customFieldsHandler = customFieldsHandler;
            _httpErrorHandler = httpErrorHandler;
        }

        /// <summary>
        /// Set from outside after construction; it stays null until then.
        /// </summary>
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        public async Task<SplitEventArgs> SplitTimeEntryAsync(TimeEntry originalEntry, DateTime splitAt)
        {
            // An entry that is not synced yet (an error entry) is split locally: its pieces get
            // fresh ids and are recorded as error entries. Otherwise the server splits it when
            // online, and offline the pieces are marked for a Put on sync.
            var result = originalEntry.HasMissingRequiredFields
                ? SplitNotSyncEntry(originalEntry, splitAt)
                : TimeTrackerViewModel.IsOffline
                    ? SplitEntryOffline(originalEntry, splitAt)
                    : await SplitEntryOnlineAsync(originalEntry, splitAt);

            // A null or empty piece list ends the split with a null result instead of event args,
            // so callers must check for null before offering an undo.
            if (result == null || result.Count == 0)
            {
                return null;
            }

            return new SplitEventArgs(originalEntry, result, splitAt);
        }

        private async Task<List<TimeEntry>> SplitEntryOnlineAsync(TimeEntry originalEntry, DateTime splitAt)
        {
            var pieces = await UserHandler.SplitTimeEntry(ViewModelBase.ActiveWorkspace?.id, originalEntry.id, splitAt,
                ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));

            // The two pieces the server returns take the original's place in the local container.
            if (pieces != null && pieces.Count > 0)
            {
                // The original is removed before the pieces are added, so the container never
                // holds the original and its pieces together.
                _localDataHandler.RemoveEntries([originalEntry.id]);
                _localDataHandler.AddEntries(pieces, forceAllDataCountIncreasing: true);
            }

            return pieces;
        }
            
        private List<TimeEntry> SplitNotSyncEntry(TimeEntry originalEntry, DateTime splitAt)
        {
            // Both pieces start as copies of the original and then get their own id and interval;
            // for an original from 09:00 to 11:00 split at 10:00, this piece covers 09:00 to 10:00
            // and the second 10:00 to 11:00, and UpdateDuration recomputes one hour for each.
            var first = new TimeEntry(originalEntry)
            {
                id = IdUtil.GenerateId(),
                timeInterval = new TimeInterval
                {
                    start = originalEntry.timeInterval.start,
                    end = splitAt,
                    timeZone = originalEntry.timeInterval.timeZone
                }
            };
            first.UpdateDuration();

            var second = new TimeEntry(originalEntry)
            {
                id = IdUtil.GenerateId(),
                timeInterval = new TimeInterval
                {
                    start = splitAt,
                    end = originalEntry.timeInterval.end.Value,
                    timeZone = originalEntry.timeInterval.timeZone
                }
            };
            second.UpdateDuration();

            // The original leaves both the error list and the entry list, and both pieces join
            // both lists, so they stay tracked as unsynced just as the original was.
            _localDataHandler.RemoveErrorEntry(originalEntry.id);
            _localDataHandler.RemoveEntries([originalEntry.id]);
            _localDataHandler.AddErrorEntries([first, second]);
            _localDataHandler.AddEntries([first, second], forceAllDataCountIncreasing: true);

            return [first, second];
        }

        public async Task<bool> UndoSplitAsync(SplitEventArgs args)
        {
            // Reverses SplitNotSyncEntry step for step: the pieces leave both lists and the
            // original returns to both.
            if (args.OriginalEntry.HasMissingRequiredFields)
            {
                _localDataHandler.RemoveEntries(args.SplittedEntries.Select(x => x.id).ToList());
                _localDataHandler.RemoveErrorEntries(args.SplittedEntries.Select(x => x.id));
                _localDataHandler.AddEntries([args.OriginalEntry], forceAllDataCountIncreasing: true);
                _localDataHandler.AddErrorEntries([args.OriginalEntry]);

                return true;
            }

            if (!TimeTrackerViewModel.IsOffline)
            {
                // Online the pieces are deleted on the server and the original is restored there,
                // through the same calls as deleting entries and undoing a delete.
                await _timeEntryHandler.DeleteTimeEntriesAsync(args.SplittedEntries.Select(x => x.id).ToArray(), new List<TimeEntry>());
                var restoredEntries = await UserHandler.RestoreTimeEntries(new TimeEntryList([args.OriginalEntry]), ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));

                // The result reflects only whether the restore call returned something; the delete
                // call above does not affect it.
                return restoredEntries != null;
            }

            // Offline, pieces for which IsNew holds are simply dropped from the container, while
            // the others stay and are marked DELETE.
            var entriesToBeRemoved = args.SplittedEntries.Where(x => x.IsNew());

            if (entriesToBeRemoved.Count() > 0)
            {
                _localDataHandler.RemoveEntries(entriesToBeRemoved.Select(x => x.id).ToList());
            }

            var entriesToBeUpdated = args.SplittedEntries.Where(x => !x.IsNew());

            foreach (var item in entriesToBeUpdated)
            {
                item.SaveOperation = SaveOperation.DELETE;
            }

            // The marked pieces and the original are added back in one call; the original keeps
            // whatever SaveOperation it carries at this point.
            _localDataHandler.AddEntries(entriesToBeUpdated.Concat([args.OriginalEntry]).ToList(), forceAllDataCountIncreasing: true);

            return true;
        }

        private List<TimeEntry> SplitEntryOffline(TimeEntry originalEntry, DateTime splitAt)
        {
            // Offline pieces get ids from the generator for new offline entries and are marked
            // UPDATE, in contrast to the plain ids used for unsynced entries.
            var first = new TimeEntry(originalEntry)
            {
                id = IdUtil.GenerateIdForNewOfflineEntry(),
                SaveOperation = SaveOperation.UPDATE,
                timeInterval = new TimeInterval
                {
                    start = originalEntry.timeInterval.start,
                    end = splitAt,
                    timeZone = originalEntry.timeInterval.timeZone
                }
            };
            first.UpdateDuration();

            var second = new TimeEntry(originalEntry)
            {
                id = IdUtil.GenerateIdForNewOfflineEntry(),
                SaveOperation = SaveOperation.UPDATE,
                timeInterval = new TimeInterval
                {
                    start = splitAt,
                    end = originalEntry.timeInterval.end.Value,
                    timeZone = originalEntry.timeInterval.timeZone
                }
            };
            second.UpdateDuration();

            // An original for which IsNew holds is removed from the container; any other original
            // stays there and is only marked DELETE.
            if (originalEntry.IsNew())
            {
                _localDataHandler.RemoveEntries([originalEntry.id]);
            }
            else
            {
                originalEntry.SaveOperation = SaveOperation.DELETE;
            }

            _localDataHandler.AddEntries([first, second], forceAllDataCountIncreasing: true);

            return [first, second];
        }
    }
}
