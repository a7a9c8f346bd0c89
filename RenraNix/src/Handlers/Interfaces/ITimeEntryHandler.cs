/*
 * Declares the time-entry operations behind the time-tracker view model. They cover permission
 * checks, sending or queuing entries offline, updating single fields or whole entries, deleting,
 * searching, and rendering period entries into a StackPanel. Descriptions and required fields are
 * validated. Entries with errors are tracked per user and workspace. It also exposes the ids of
 * deleted entries updated offline and the control view model for each entry. Update hooks accept a
 * changed tag, client, task or project.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;
using RenraNix.ScreenshotRecording;
using RenraNix.ViewModels.Interfaces;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RenraNix.Handlers.Interfaces
{
    public interface ITimeEntryHandler : ITimeTrackerViewModelAware
    {
        List<string> DeletedTimeEntriesThatAreUpdatedInOfflineIds { get; }
        List<ITimeEntryControlViewModel> TimeEntryControlViewModels { get; }

        bool CanContinueTimeEntry (TimeEntry timeEntry);
        bool CanDeleteTimeEntry (object param);
        bool CanDuplicateTimeEntry (object param);
        void CopyProperties (TimeEntry copyFromEntry, TimeEntry copyToEntry);
        /// <summary>
        /// SendTimeEntryOrQueueOfflineAsync and SendTimeEntryRequestAsync both take a
        /// SendEntryConfig and return a string.
        /// </summary>
        Task<string> SendTimeEntryOrQueueOfflineAsync (SendEntryConfig config);
        Task DeleteTimeEntriesAsync (string[] entryIdsToBeDeleted, List<TimeEntry> deletedEntries);
        Task<string> SendTimeEntryRequestAsync (SendEntryConfig config);
        void RenderTimeEntries (StackPanel entriesHostControl, IList<PeriodEntry> periodEntriesToRender);

        Task<List<TimeEntrySearchResult>> SearchForTimeEntriesAsync (string searchText);
        /// <summary>
        /// Needs the full project list besides the entry and the search result.
        /// </summary>
        void SetupTimeEntryFromSearchResult (TimeEntry timeEntry, TimeEntrySearchResult timeEntrySearchResult, IList<Project> allProjects);

        Task SyncTimeEntriesAsync (IScreenshotsFeature screenshotsFeature);
        /// <summary>
        /// Takes the custom fields handler as a parameter and returns a list of strings.
        /// </summary>
        Task<List<string>> UpdateTimeEntryAsync (TimeEntry previousTimeEntry, TimeEntry newTimeEntry, ICustomFieldsHandler customFieldsHandler);
        /// <summary>
        /// Generic over the request type, with the field name and the list of changed fields passed
        /// alongside; it returns a TimeEntryResponse.
        /// </summary>
        Task<TimeEntryResponse> UpdateTimeEntryFieldAsync<TRequest> (string entryId, string fieldName, List<string> changedFields, TRequest request);
        /// <summary>
        /// maxDescriptionLength defaults to 3000, and the modal data and shortened-description
        /// callback default to null. The window is passed as the owner for a warning modal.
        /// </summary>
        Task<bool> ValidateTimeEntryDescription (string timeEntryDescription, Window warningModalOwner, BaseModalData modalData = null, Action<string> shortenedDescription = null, int maxDescriptionLength = 3000);

        Task PrepareCurrentEntryForStartingAsync (StartTimerConfig config, IProjectsHandler projectsHandler);
        /// <summary>
        /// Reports the missing required field names through an out list alongside the bool result.
        /// </summary>
        bool ValidateTimeEntry (TimeEntry timeEntry, WorkspaceSettings workspaceSettings, ICustomFieldsHandler customFieldsHandler, out List<string> missingRequiredFieldNames);

        void AddEntryToEntriesWithErrorsList (TimeEntry timeEntry);
        void RemoveEntryFromErrorEntriesList (TimeEntry timeEntry);
        Task HandleTimeEntryWithMissingRequiredFieldAsync (TimeEntry timeEntry);

        void LoadEntriesWithErrors (string userId, string workspaceId);
        /// <summary>
        /// Takes the user id, the active workspace and the custom fields handler, and returns an
        /// int.
        /// </summary>
        Task<int> TrySyncErrorEntriesAsync (string userId, Workspace activeWorkspace, ICustomFieldsHandler customFieldsHandler);

        void TagUpdated (GarlelioTag updatedTag);
        void ClientUpdated (Client updatedClient);
        void TaskUpdated (GarlelioTask updatedTask);
        void ProjectUpdated (Project updatedProject);
        void UpdateEntriesTimeFormat ();
    }
}
