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

        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        /// <summary>
        /// Returns null when either split path produced no entries.
        /// </summary>
        public async Task<SplitEventArgs> SplitTimeEntryAsync(TimeEntry originalEntry, DateTime splitAt)
        {
            // The user setting chooses the path: local entries get fresh ids and are also recorded
            // as error entries, while the offline path marks the pieces for a Put on sync.
            var result = User.SplitLocalEntries
                ? SplitNotSyncEntry(originalEntry, splitAt)
                : SplitEntryOffline(originalEntry, splitAt);

            if (result == null || result.Count == 0)
            {
                return null;
            }

            return new SplitEventArgs(originalEntry, result, splitAt);
        }
            
        private List<TimeEntry> SplitNotSyncEntry(TimeEntry originalEntry, DateTime splitAt)
        {
            // Both pieces copy the original and share the split moment, so no time is lost or
            // counted twice; for example 9:00–11:00 split at 10:00 gives 9:00–10:00 and
            // 10:00–11:00.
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

            // The original is removed from the error list as well as the entries, so it is not
            // synced alongside its two pieces.
            _localDataHandler.RemoveErrorEntry(originalEntry.id);
            _localDataHandler.RemoveEntries([originalEntry.id]);
            _localDataHandler.AddErrorEntries([first, second]);
            _localDataHandler.AddEntries([first, second], forceAllDataCountIncreasing: true);

            return [first, second];
        }

        public async Task<bool> UndoSplitAsync(SplitEventArgs args)
        {
            if (User.SplitLocalEntries)
            {
                // This mirrors SplitNotSyncEntry in reverse: the pieces come out of both stores
                // and the original goes back into both.
                _localDataHandler.RemoveEntries(args.SplittedEntries.Select(x => x.id).ToList());
                _localDataHandler.RemoveErrorEntries(args.SplittedEntries.Select(x => x.id));
                _localDataHandler.AddEntries([args.OriginalEntry], forceAllDataCountIncreasing: true);
                _localDataHandler.AddErrorEntries([args.OriginalEntry]);

                return true;
            }

            // Pieces that were never synced are simply dropped locally; pieces that are already on
            // the server are marked for deletion instead.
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

            // The original is added back after the deletions are queued, so the next sync restores
            // it in place of its pieces.
            _localDataHandler.AddEntries(entriesToBeUpdated.Concat([args.OriginalEntry]).ToList(), forceAllDataCountIncreasing: true);

            return true;
        }

        private List<TimeEntry> SplitEntryOffline(TimeEntry originalEntry, DateTime splitAt)
        {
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

            // An original that was never synced can be dropped locally; a synced one is marked for
            // deletion so the server copy is removed on sync.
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
