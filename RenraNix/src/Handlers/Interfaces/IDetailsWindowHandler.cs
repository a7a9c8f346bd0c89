/*
 * Declares the entry points that open the details window. It can open for a generic input, an
 * existing entry, a new entry, a search result or a group of entries. It also covers entries added
 * or merged from the auto tracker. Most of them take an optional callback that receives a
 * DialogResult carrying DetailsViewOutputData, and it defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RenraNix.View;
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.Interfaces
{
    public interface IDetailsWindowHandler : ITimeTrackerViewModelAware
    {
        Task HandleDetailsWindowAsync (DetailsViewInputData data);

        /// <summary>
        /// sendTimeEntryToServer and saveButtonValidationEnabled both default to true; pass false
        /// to turn either off.
        /// </summary>
        Task HandleDetailsWindowForExistingEntryAsync (
            TimeEntry timeEntry,
            bool sendTimeEntryToServer = true,
            bool saveButtonValidationEnabled = true,
            Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);

        /// <summary>
        /// This overload takes a description and a duration given as a string; the next one takes a
        /// ready TimeEntry.
        /// </summary>
        Task HandleDetailsWindowForNewEntryAsync (string entryDescription, string entryDurationAsString, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);
        Task HandleDetailsWindowForNewEntryAsync (TimeEntry entry, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);
        Task HandleDetailsWindowForNewEntryFromSearchResultAsync (TimeEntry entry, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);
        Task HandleDetailsWindowForGroupEntryAsync (List<TimeEntry> timeEntries, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);
        Task AddFromAutoTrackerAsync (List<TimeEntry> timeEntries, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);
        /// <summary>
        /// Takes the merge entry together with an int count of items being merged.
        /// </summary>
        Task MergeFromAutoTrackerAsync (TimeEntry mergeEntry, int mergeItemsCount, Action<DialogResult<DetailsViewOutputData>> onDetailsClosed = null);

        /// <summary>
        /// Takes a raw socket message and reports through its bool result whether an open details
        /// window was refreshed.
        /// </summary>
        Task<bool> TryRefreshCurrentlyOpenedDetailsWindowAsync (string socketMessage);
    }
}
