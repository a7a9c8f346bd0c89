/*
 * Declares a tag handler bound to the time-tracker view model. It keeps a settable global tag list
 * and offers paged loading and search with an optional callback and filter. It also saves tags,
 * syncs them against entries, and adds an entry's tags to the global list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.Interfaces
{
    public interface ITagsHandler : ITimeTrackerViewModelAware
    {
        List<GarlelioTag> Tags { get; set; }

        Task<string> AddOrUpdateTagAsync (GarlelioTag tag);
        void AddTagsFromEntryToGlobalTagsList (TimeEntry timeEntry);

        Task<IEnumerable<object>> GetSearchResultAsync (string inputText,
                                              Action<EnumerableChangedEventArgs<GarlelioTag>> listModifiedAction = null,
                                              Predicate<GarlelioTag> additionalFilter = null);

        Task LoadTagsAsync ();
        Task<List<GarlelioTag>> LoadMoreTagsAsync ();
        /// <summary>
        /// Takes the full tag list and a single time entry.
        /// </summary>
        void CheckTagsFromEntry (IList<GarlelioTag> allTags, TimeEntry timeEntry);
        Task SyncTagsAsync (IList<TimeEntry> timeEntries);
        void TagUpdated (GarlelioTag garlelioTag);
    }
}
