/*
 * Keeps a workspace's tag list in memory and merges into it the tags found on time entries.
 * LoadTagsAsync resets paging and fills Tags from the first server page, or from local data when
 * offline. It then shares that list with the local data container, and LoadMoreTagsAsync appends
 * later pages until an empty page ends paging. Searches ask the server when online and otherwise
 * filter Tags by name. SyncTagsAsync uploads tags left unsaved by offline work and repoints time
 * entries to the ids the server returns.
 */
using RenraNix.Extensions;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static RenraNix.ViewModels.Base.ViewModelBase;

namespace RenraNix.Handlers
{
    /// <summary>
    /// The methods that read TimeTrackerViewModel.IsOffline do so without a null check, so that
    /// property must be assigned before any of them run.
    /// </summary>
    public class TagsHandler : RenraNixHandlerBase, ITagsHandler, ITimeTrackerViewModelAware
    {
        #region Private Members

        private IUserHandler _userHandler;
        private IHttpErrorHandler _httpErrorHandler;
        private ILocalDataHandler _localDataHandler;
        /// <summary>
        /// Holds the last page requested: LoadTagsAsync sets it to 1, and LoadMoreTagsAsync
        /// pre-increments it, so its first call asks for page 2.
        /// </summary>
        private int _currentTagsPage;
        /// <summary>
        /// Set once a page comes back null or empty, and cleared only by LoadTagsAsync, so later
        /// LoadMoreTagsAsync calls return an empty list without a request.
        /// </summary>
        private bool _noMoreTagsToLoad;

        #endregion

        public TagsHandler(IUserHandler userHandler, IHttpErrorHandler httpErrorHandler, ILocalDataHandler localDataHandler) : base(userHandler)
        {
            _userHandler = userHandler;
            _httpErrorHandler = httpErrorHandler;
            _localDataHandler = localDataHandler;
        }

        #region Public Proeprties

        /// <summary>
        /// Null until LoadTagsAsync runs; after that it is the same list instance as
        /// DataContainer.Tags, so tags added here also appear in the local data.
        /// </summary>
        public List<GarlelioTag> Tags { get; set; }

        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Yields an empty string when there is no workspace id or the app is offline. Otherwise it
        /// yields the id from the server's reply, or null if the reply is null. Tags for which
        /// IsNew() holds are posted, and all others are put.
        /// </summary>
        public async Task<string> AddOrUpdateTagAsync(GarlelioTag tag)
        {
            if (string.IsNullOrEmpty(ActiveWorkspace?.id) || TimeTrackerViewModel.IsOffline)
                return string.Empty;

            return await PerformHandlerActionWithResultAsync(async () =>
                {
                    if (tag.IsNew())
                        return (await _userHandler.PostTag(tag, ActiveWorkspace?.id, CreateDefaultApiConfigData(_httpErrorHandler)))?.id;

                    return (await _userHandler.PutTag(tag, ActiveWorkspace?.id, CreateDefaultApiConfigData(_httpErrorHandler)))?.id;
                }
            );
        }

        public void AddTagsFromEntryToGlobalTagsList(TimeEntry timeEntry)
        {
            if (timeEntry?.tags == null || Tags == null)
                return;

            foreach (var tag in timeEntry.tags)
            {
                // Archived entry tags are skipped, and IsEqualTo keeps a tag that is already
                // listed from being added twice.
                if (!tag.archived && !Tags.Any(x => x.IsEqualTo(tag)))
                    Tags.Add(tag);
            }
        }

        public void CheckTagsFromEntry(IList<GarlelioTag> allTags, TimeEntry timeEntry)
        {
            // With no entry tags the method returns early, so IsChecked flags left from an earlier
            // entry are not cleared.
            if (allTags == null || allTags.Count == 0 || timeEntry == null || timeEntry.tags == null || timeEntry.tags.Count == 0)
                return;

            for (int i = 0; i < allTags.Count; i++)
                allTags[i].IsChecked = timeEntry.tags.Any(entryTag => entryTag.IsEqualTo(allTags[i]));
        }

        /// <summary>
        /// Online, server results whose name has no exact, case-sensitive match in Tags are
        /// appended and reported through listModifiedAction. For example, with "Work" loaded and
        /// "work" returned, "work" is added. Offline or on a null reply, Tags is filtered by a
        /// case-insensitive substring.
        /// </summary>
        public async Task<IEnumerable<object>> GetSearchResultAsync(string inputText, System.Action<EnumerableChangedEventArgs<GarlelioTag>> listModifiedAction = null, System.Predicate<GarlelioTag> additionalFilter = null)
        {
            return await PerformHandlerActionWithResultAsync<IEnumerable<object>>(async () =>
                {
                    if (!TimeTrackerViewModel.IsOffline)
                    {
                        var result = await _userHandler.GetTagsSearch(ActiveWorkspace?.id, StringUtil.UrlEncode(inputText), CreateDefaultApiConfigData(_httpErrorHandler));

                        // A null reply falls back to the local list, so the search still returns
                        // something when the call fails.
                        if (result == null)
                            return Tags?.Where(t => t.name.Contains(inputText, System.StringComparison.OrdinalIgnoreCase))
                                       ?.FilterEnumerable(additionalFilter);

                        var newOrmodified = new List<GarlelioTag>();

                        // When Tags is not loaded, nothing is merged and the callback is not
                        // raised, but the server result is still returned.
                        if (Tags != null)
                        {
                            foreach (var item in result)
                            {
                                if (!Tags.Any(x => x.name.Equals(item.name)))
                                {
                                    Tags.Add(item);
                                    newOrmodified.Add(item);
                                }
                            }
                        }

                        if (newOrmodified.Count > 0)
                            listModifiedAction?.Invoke(new EnumerableChangedEventArgs<GarlelioTag>(Tags, newOrmodified));

                        return result?.FilterEnumerable(additionalFilter);
                    }

                    return Tags?.Where(t => t.name.Contains(inputText, System.StringComparison.OrdinalIgnoreCase))
                               ?.FilterEnumerable(additionalFilter);
                }
            );
        }

        public async Task<List<GarlelioTag>> LoadMoreTagsAsync()
        {
            return await PerformHandlerActionWithResultAsync(async () =>
                {
                    // Both offline and an exhausted list give an empty list without touching the
                    // page counter.
                    if (TimeTrackerViewModel.IsOffline || _noMoreTagsToLoad)
                        return new List<GarlelioTag>();

                    var tags = await _userHandler.GetTags(ActiveWorkspace?.id, ++_currentTagsPage, CreateDefaultApiConfigData(_httpErrorHandler));

                    // A null or empty page marks the end of the list. The counter stays at the
                    // page that was asked for.
                    if (tags == null || tags.Count <= 0)
                    {
                        _noMoreTagsToLoad = true;

                        return new List<GarlelioTag>();
                    }

                    var newTags = new List<GarlelioTag>();

                    foreach (var tag in tags)
                    {
                        // Only tags this page added are returned, with archived tags and ids
                        // already present left out, so callers can append just the new ones.
                        if (!tag.archived && !Tags.Any(x => x.id == tag.id))
                        {
                            Tags.Add(tag);
                            newTags.Add(tag);
                        }
                    }

                    return newTags;
                }
            );
        }

        public async Task LoadTagsAsync()
        {
            await PerformHandlerActionWithoutResultAsync(async () =>
                {
                    _currentTagsPage = 1;
                    _noMoreTagsToLoad = false;

                    // Offline, the list comes from the local container, so the assignment below
                    // puts the same list back.
                    var tagsList = TimeTrackerViewModel.IsOffline
                                       ? _localDataHandler.DataContainer.Tags
                                       : await _userHandler.GetTags(ActiveWorkspace?.id, _currentTagsPage, CreateDefaultApiConfigData(_httpErrorHandler));

                    Tags = tagsList;
                    _localDataHandler.DataContainer.Tags = Tags;

                    // The entries' tags are merged after Tags is replaced, so tags used on loaded
                    // entries are listed even if the first page lacked them.
                    LoadTagsFromEntries(_localDataHandler.DataContainer.Data, TimeTrackerViewModel.CurrentTimeEntry);
                }
            );
        }

        public async Task SyncTagsAsync(IList<TimeEntry> timeEntries)
        {
            if (TimeTrackerViewModel.IsOffline || Tags == null)
                return;

            // Indexes are taken once, up front. The loop only replaces elements in place and never
            // adds or removes any, so each index stays valid.
            var unsavedTagsIndexes = Tags.GetIndexes(tag => tag != null && tag.IsUnsaved());

            if (unsavedTagsIndexes == null || unsavedTagsIndexes.Count <= 0)
                return;

            GarlelioLogger.AddDebug($"Syncing {unsavedTagsIndexes.Count} tags from offline mode.");

            for (int i = 0; i < unsavedTagsIndexes.Count; i++)
            {
                var tag = Tags[unsavedTagsIndexes[i]];

                try
                {
                    // The pre-sync id is kept because time entries still refer to the tag by it
                    // when they are repointed below.
                    var originalId = tag.id;
                    string newId = null;

                    switch (tag.SaveOperation)
                    {
                        case SaveOperation.INSERT:
                        case SaveOperation.UPDATE:

                            var urlEncodedName = StringUtil.UrlEncode(tag.name);
                            // This lookup is made without the HTTP error handler that the other
                            // calls pass.
                            var existingClientWithSameName = await _userHandler.GetTagByName(ActiveWorkspace?.id, urlEncodedName, CreateDefaultApiConfigData());

                            if (existingClientWithSameName != null && existingClientWithSameName.id != tag.id)
                            {
                                // Another tag with the same name already exists online, so the
                                // offline tag is replaced by it rather than posting a duplicate;
                                // entries are then pointed at the existing tag's id. When the match
                                // is this tag (an offline edit that kept its name), the edit is
                                // uploaded instead.
                                Tags[unsavedTagsIndexes[i]] = existingClientWithSameName;
                                newId = existingClientWithSameName.id;
                            }
                            else
                            {
                                newId = await AddOrUpdateTagAsync(tag);
                            }

                            break;
                    }

                    // Without an id from the server (a save operation the switch ignores, or a
                    // failed call) the tag keeps its id and operation and is tried again on the
                    // next sync.
                    if (string.IsNullOrEmpty(newId))
                        continue;

                    // When an online tag with the same name replaced the offline one, these writes
                    // go to the replacement.
                    Tags[unsavedTagsIndexes[i]].SaveOperation = SaveOperation.NONE;
                    Tags[unsavedTagsIndexes[i]].id = newId;

                    // Update offline entries with the new ID
                    if (timeEntries != null)
                    {
                        var isArchived = Tags[unsavedTagsIndexes[i]].archived;

                        foreach (var entry in timeEntries.Where(x => x.tags != null && x.tags.Count > 0))
                        {
                            // The walk runs backwards so that RemoveAt does not shift the next
                            // element to be checked.
                            for (int j = entry.tags.Count - 1; j >= 0; j--)
                            {
                                if (entry.tags[j].id != originalId)
                                    continue;

                                // An archived tag is dropped from the entry, and an active one is
                                // swapped in as the same instance held in Tags.
                                if (isArchived)
                                    entry.tags.RemoveAt(j);
                                else
                                    entry.tags[j] = Tags[unsavedTagsIndexes[i]];

                                // Entries already marked unsaved keep their operation, such as
                                // INSERT, and the rest are marked UPDATE so their changed tags are
                                // uploaded.
                                if (!entry.IsUnsaved())
                                    entry.SaveOperation = SaveOperation.UPDATE;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // One tag's failure is logged and the loop moves on, so the other tags still
                    // sync and the failed one is retried next time.
                    GarlelioLogger.AddError(ex, $"Tag with index {i} and name {tag?.name} failed to sync");
                }
            }
        }

        /// <summary>
        /// Copies only the name onto the stored tag with the same id. Offline, it marks the tag
        /// UPDATE so SyncTagsAsync uploads it later.
        /// </summary>
        public void TagUpdated(GarlelioTag garlelioTag)
        {
            if (string.IsNullOrEmpty(garlelioTag?.id))
                return;

            var existingTag = Tags.FirstOrDefault(x => x.id == garlelioTag.id);

            if (existingTag == null)
                return;

            existingTag.name = garlelioTag.name;

            if (TimeTrackerViewModel.IsOffline)
                existingTag.SetSaveOperation(SaveOperation.UPDATE);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Collects the entries whose tags should appear in the global list and merges each one's
        /// active tags into Tags.
        /// </summary>
        private void LoadTagsFromEntries(TimeEntriesBulk timeEntriesBulk, TimeEntry currentTimeEntry)
        {
            if (timeEntriesBulk?.timeEntriesList == null)
                return;

            // filter archived projects
            var entries = timeEntriesBulk.timeEntriesList.Where(e => e.project != null && !e.project.archived).ToList();

            // The current entry is added by id when it is missing, even if its project is null or
            // archived, so its tags stay available.
            if (currentTimeEntry != null && !entries.Any(x => x.id == currentTimeEntry.id))
            {
                entries.Add(currentTimeEntry);
            }

            foreach (var entry in entries)
            {
                AddTagsFromEntryToGlobalTagsList(entry);
            }
        }

        #endregion
    }
}
