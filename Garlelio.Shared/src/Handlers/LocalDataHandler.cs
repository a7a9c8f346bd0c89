/*
 * Keeps one time-entry container in memory as DataContainer, loaded from the container repository,
 * and edits its entry list in place. Those edits reach storage only through UpdateDataContainer,
 * or through RemoveEntries when save is set. LoadDataContainer must run first; until then the
 * entry methods return without doing anything. Upsert, add and remove raise
 * EntriesFromContainerModified with the affected ids, and they decide whether to raise it, and
 * which status to send, by comparing the entry-list count before and after. Error entries,
 * stop-entry data and offline survey data skip the container and go straight to storage through
 * the repository or a DbContext from the unit of work.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using Garlelio.Shared.Model.Survey;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers
{
    public class LocalDataHandler : ILocalDataHandler
    {
        #region Fields
        /// <summary>
        /// Static, so every LocalDataHandler instance shares this one lock and container updates
        /// from different handlers run one at a time.
        /// </summary>
        private static readonly Lock _updateContainerLock = new();
        private IGarlelioContainerRepositoryEF _garlelioContainerRepository;
        private IUnitOfWork _unitOfWork;
        #endregion

        #region Constructors
        //events
        public event Action<string[], ResourceStatus> EntriesFromContainerModified;

        //ctor
        public LocalDataHandler(IGarlelioContainerRepositoryEF garlelioContainerRepository, IUnitOfWork unitOfWork)
        {
            _garlelioContainerRepository = garlelioContainerRepository;
            _unitOfWork = unitOfWork;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Container data.
        /// </summary>
        public GarlelioContainer DataContainer { get; private set; }
        #endregion

        /// <summary>
        /// Stores the container through the repository but leaves DataContainer unchanged;
        /// LoadDataContainer has to run before the new container becomes the in-memory one.
        /// </summary>
        public void AddDataContainer(GarlelioContainer container)
        {
            ArgumentNullException.ThrowIfNull(container, nameof(container));

            _garlelioContainerRepository.Add(container);
        }

        public void LoadDataContainer()
        {
            // Replaces the in-memory reference, so edits to the previous instance that were never
            // passed to UpdateDataContainer are not written by this call.
            DataContainer = _garlelioContainerRepository.GetCurrentContainer();
        }

        public void RemoveDataContainer()
        {
            // After this, DataContainer is null, so UpdateDataContainer and the entry methods
            // below return early until LoadDataContainer runs again.
            _garlelioContainerRepository.Remove(DataContainer);
            DataContainer = null;
        }

        public void AddErrorEntry(TimeEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // The pending save operation is reset to NONE before the entry is stored among the
            // error entries.
            entry.SaveOperation = SaveOperation.NONE;
            _garlelioContainerRepository.AddErrorEntries([entry]);
        }

        public List<TimeEntry> GetErrorEntries(string userId, string workspaceId)
        {
            return _garlelioContainerRepository.GetErrorEntries(userId, workspaceId);
        }

        public void AddErrorEntries(IEnumerable<TimeEntry> errorEntries)
        {
            if (errorEntries == null || !errorEntries.Any())
            {
                return;
            }

            // Every entry has its SaveOperation set to NONE before the whole batch is handed to
            // the repository in one call.
            foreach (TimeEntry errorEntry in errorEntries)
            {
                errorEntry.SaveOperation = SaveOperation.NONE;
            }

            _garlelioContainerRepository.AddErrorEntries(errorEntries);
        }

        public int RemoveErrorEntry(string id)
        {
            // Returns the repository's count unchanged.
            return _garlelioContainerRepository.RemoveErrorEntry(id);
        }

        public int RemoveErrorEntries(IEnumerable<string> ids)
        {
            return _garlelioContainerRepository.RemoveErrorEntries(ids);
        }

        public void UpdateDataContainer()
        {
            using Lock.Scope _ = _updateContainerLock.EnterScope();
            if (DataContainer == null)
            {
                return;
            }

            _garlelioContainerRepository.Update(DataContainer);
        }

        public void UpsertTimeEntry(UpsertEntryConfig config)
        {
            if (DataContainer?.Data == null || config?.TimeEntry == null)
                return;

            // The count before the upsert decides the event status: 10 before and 11 after raises
            // ADDED, while 10 and 10 raises MODIFIED. A null list before and a filled list after
            // also counts as a change, so ADDED.
            int? oldAllDataCount = DataContainer.Data.timeEntriesList?.Count;

            // The upsert always runs; FireContainerModifiedEvent only decides whether the event
            // below is raised.
            DataContainer.Data.UpsertTimeEntry(config.TimeEntry, config.ApprovalPeriod, config.User, config.TimeZoneInfo);

            //Fire container modifed event
            if (!config.FireContainerModifiedEvent)
                return;

            if (oldAllDataCount != DataContainer.Data.timeEntriesList?.Count)
                EntriesFromContainerModified?.Invoke([config.TimeEntry.id], ResourceStatus.ADDED);
            else
                EntriesFromContainerModified?.Invoke([config.TimeEntry.id], ResourceStatus.MODIFIED);
        }

        public void RemoveEntries(List<string> entryIds, bool fireEntriesModifiedEvent = true, bool save = false)
        {
            if (DataContainer?.Data?.timeEntriesList == null || entryIds == null || entryIds.Count <= 0)
                return;

            //Remove entries
            int oldCount = DataContainer.Data.timeEntriesList.Count;

            // The event below fires when at least one entry was removed, and it carries every
            // requested id. For example, ids [a, b] where only a is present drops the count by 1
            // and still reports both a and b as DELETED.
            int removedCount = DataContainer.Data.timeEntriesList.RemoveAll(x => entryIds.Contains(x.id));
            // Keeps the total in step with the list: a total of 50 with 2 entries removed becomes
            // 48.
            DataContainer.Data.allEntriesCount -= removedCount;

            // Without save, the removal exists only in memory until UpdateDataContainer is called.
            if (save)
                UpdateDataContainer();

            //Fire container modifed event
            if (oldCount != DataContainer.Data.timeEntriesList?.Count && fireEntriesModifiedEvent)
                EntriesFromContainerModified?.Invoke([.. entryIds], ResourceStatus.DELETED);
        }

        public void AddEntries(List<TimeEntry> entries, bool forceAllDataCountIncreasing, bool fireEntriesModifiedEvent = true)
        {
            if (entries == null || entries.Count <= 0 || DataContainer?.Data == null)
                return;

            // The event fires only if the list size changed, and it then lists the ids of all
            // passed entries, including any that did not change the count.
            int? oldEntriesCount = DataContainer.Data.timeEntriesList?.Count;

            // forceAllDataCountIncreasing is passed through unchanged to the container data's own
            // AddEntries.
            DataContainer.Data.AddEntries(forceAllDataCountIncreasing, entries);

            //Fire container modifed event
            if (fireEntriesModifiedEvent && oldEntriesCount != DataContainer.Data.timeEntriesList?.Count)
                EntriesFromContainerModified?.Invoke([.. entries.Select(x => x.id)], ResourceStatus.ADDED);
        }

        public TimeEntry GetRunningEntry()
        {
            List<TimeEntry> allEntriesList = DataContainer?.Data?.timeEntriesList;
            if (allEntriesList == null || allEntriesList.Count <= 0)
                return null;

            // The first entry that has an interval with no end counts as running; entries with no
            // interval are skipped, and null is returned when nothing matches.
            return DataContainer.Data.timeEntriesList.FirstOrDefault(x => x.timeInterval != null && x.timeInterval.end == null);
        }

        public bool HasRunningEntry()
        {
            List<TimeEntry> allEntriesList = DataContainer?.Data?.timeEntriesList;
            if (allEntriesList == null || allEntriesList.Count <= 0)
                return false;
            // Uses the same running test as GetRunningEntry but stops at the first match without
            // returning it.
            return DataContainer.Data.timeEntriesList.Any(x => x.timeInterval != null && x.timeInterval.end == null);
        }

        public async Task<int> RemoveStopEntryDataAsync(string userId, string workspaceId)
        {
            // A blank user or workspace id returns 0 without opening a context.
            if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(workspaceId))
            {
                return 0;
            }

            using DbContext dbContext = await _unitOfWork.CreateDbContextAsync();
            // ExecuteDeleteAsync deletes the matching rows in the database without loading them
            // and returns the number of rows deleted.
            return await dbContext.Set<StopEntryData>().Where(x => x.UserId == userId && x.WorkspaceId == workspaceId).ExecuteDeleteAsync();
        }

        public void AddStopEntryData(StopEntryData stopEntryData)
        {
            if (stopEntryData == null)
            {
                return;
            }

            // The id is assigned before the transaction, so the row that is added always carries
            // one.
            stopEntryData.AssignIdIfEmpty();

            _unitOfWork.ExecuteInTransaction((dbContext) =>
            {
                // The duplicate test matches on EntryId and UserId only, not on workspace. If a
                // match exists, the stored record is kept and the new one is silently dropped.
                if (dbContext.Set<StopEntryData>().Any(x => x.EntryId == stopEntryData.EntryId && x.UserId == stopEntryData.UserId))
                {
                    return;
                }

                dbContext.Set<StopEntryData>().Add(stopEntryData);
            });
        }

        public async Task<StopEntryData> GetStopEntryDataAsync(string userId, string workspaceId)
        {
            using DbContext dbContext = await _unitOfWork.CreateDbContextAsync();
            // Unlike removal, there is no blank-id guard here; the result is the first matching
            // row, or null.
            return await dbContext.Set<StopEntryData>().FirstOrDefaultAsync(x => x.UserId == userId && x.WorkspaceId == workspaceId);
        }

        public async Task<SurveyGetData> GetPendingSurveyDataAsync(string workspaceId)
        {
            if (string.IsNullOrWhiteSpace(workspaceId))
            {
                return null;
            }

            // Any failure while reading or mapping returns null, the same result as when no data
            // is stored.
            try
            {
                using DbContext dbContext = await _unitOfWork.CreateDbContextAsync();
                OfflineSurveyData offlineSurveyData = await dbContext.Set<OfflineSurveyData>().FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

                if (offlineSurveyData == null)
                {
                    return null;
                }

                // showSurvey is set to true whenever stored data exists, and each stored
                // dictionary pair becomes a LocalizationPair with the key as localizationKey and
                // the value as label.
                return new SurveyGetData
                {
                    showSurvey = true,
                    primaryGoalOptions = [.. offlineSurveyData.PrimaryGoals.Select(x => new LocalizationPair { localizationKey = x.Key, label = x.Value })],
                    teamSizeOptions = [.. offlineSurveyData.Sizes.Select(x => new LocalizationPair { localizationKey = x.Key, label = x.Value })],
                    billingModelOptions = [.. offlineSurveyData.Models.Select(x => new LocalizationPair { localizationKey = x.Key, label = x.Value })]
                };
            }
            catch
            {
                return null;
            }
        }

        public async Task RemoveSurveyOfflineDataAsync(string workspaceId)
        {
            if (string.IsNullOrWhiteSpace(workspaceId))
            {
                return;
            }

            try
            {
                using DbContext dbContext = await _unitOfWork.CreateDbContextAsync();
                // Deletes every stored survey row for the workspace in one statement, and errors
                // are swallowed.
                await dbContext.Set<OfflineSurveyData>().Where(x => x.WorkspaceId == workspaceId).ExecuteDeleteAsync();
            }
            catch
            {
                // try/catch to ensure that one survey data will not prevent reporting any future one
            }

        }

        public async Task SaveSurveyOfflineDataAsync(SurveyGetData surveyGetData, string workspaceId)
        {
            if (surveyGetData == null || string.IsNullOrEmpty(workspaceId))
            {
                return;
            }

            try
            {
                // The record is built before the transaction starts. A null option list, or two
                // options sharing a localizationKey, makes ToDictionary throw, which the catch
                // swallows, so nothing is saved.
                OfflineSurveyData offlineSurveyData = new()
                {
                    id = IdUtil.GenerateId(),
                    WorkspaceId = workspaceId,
                    PrimaryGoals = surveyGetData.primaryGoalOptions.ToDictionary(x => x.localizationKey, x => x.label),
                    Models = surveyGetData.billingModelOptions.ToDictionary(x => x.localizationKey, x => x.label),
                    Sizes = surveyGetData.teamSizeOptions.ToDictionary(x => x.localizationKey, x => x.label)
                };

                await _unitOfWork.ExecuteInTransactionAsync(async (dbContext) =>
                {
                    // Only the first save for a workspace is kept; later calls leave that data as
                    // it is until RemoveSurveyOfflineDataAsync deletes it.
                    if (await dbContext.Set<OfflineSurveyData>().AnyAsync(x => x.WorkspaceId == workspaceId))
                    {
                        return;
                    }

                    await dbContext.Set<OfflineSurveyData>().AddAsync(offlineSurveyData);
                });
            }
            catch
            {
                // try/catch to ensure that one survey data will not prevent reporting any future one
            }
        }
    }
}
