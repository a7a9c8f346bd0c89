/*
 * Declares the project handler bound to the time-tracker view model. It keeps a settable project
 * list and offers paged loading, search, creating, patching, and lookup on the server by id or
 * name. It also manages favorites and default-project selection, and syncs projects and tasks
 * against time entries. DefaultProjectNoLongerAvailableDetected notifies listeners about the
 * default project. Separate hooks accept an updated client, project or task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;

using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers.Interfaces
{
    public interface IProjectsHandler : ITimeTrackerViewModelAware
    {
        event Action DefaultProjectNoLongerAvailableDetected;
        List<Project> Projects { get; set; }

        /// <summary>
        /// The HTTP error handler is optional here and in PatchProjectAsync, defaulting to null.
        /// </summary>
        Task<string> AddOrUpdateProjectAsync (Project project, IHttpErrorHandler httpErrorHandler = null);
        /// <summary>
        /// Receives both the previous and the updated project and returns a Project.
        /// </summary>
        Task<Project> PatchProjectAsync (Project previous, Project updated, IHttpErrorHandler httpErrorHandler = null);

        List<Project> GetAvailableProjectsForDefaultProjectComboBox ();
        Project GetNoProjectElement ();

        Task<Project> GetProjectAndAddToGlobalListIfNotExists (string projectId);

        Task<Project> GetProjectByIdFromServerAsync (string id);
        Task<Project> GetProjectByNameFromServerAsync (string projectName);

        Task<IEnumerable<object>> GetSearchResultAsync (string inputText,
                                              Action<EnumerableChangedEventArgs<Project>> listModifiedAction,
                                              Predicate<Project> additionalFilter = null);

        /// <summary>
        /// someProjectWasDeleted defaults to false.
        /// </summary>
        Task LoadInitialProjectsAsync (bool someProjectWasDeleted = false);
        /// <summary>
        /// Returns the projects loaded by this call as a list.
        /// </summary>
        Task<List<Project>> LoadMoreProjectsAsync ();

        Task LoadProjectsFromTimeEntriesListAsync (List<TimeEntry> timeEntries);
        Task PrepareProjectForOpeningDetailsWindow (TimeEntry timeEntry);
        /// <summary>
        /// Receives the time entries, the period entries and the current running entry in one call.
        /// </summary>
        void RemoveDeletedProject (IList<TimeEntry> timeEntries, IList<PeriodEntry> periodEntries, TimeEntry currentRunningEntry);

        /// <summary>
        /// Takes a callback that refreshes the projects collection view and returns a bool.
        /// </summary>
        Task<bool> SaveFavoriteProjectsAsync (Action refreshProjectsCollectionView);

        Task SetDefaultProjectToTimeEntryAsync (TimeEntry timeEntry);
        Task SetupFavoriteProjectsAsync ();
        /// <summary>
        /// Takes the view model as a parameter even though the TimeTrackerViewModel property from
        /// ITimeTrackerViewModelAware also holds one.
        /// </summary>
        void SetValidClientsToProjects (IList<Client> clients, ITimeTrackerViewModel timeTrackerViewModel);
        Task SyncProjectsAndTasksAsync (IList<TimeEntry> timeEntries);
        void UpdateFavoriteProject (string projectId, bool isFavorite);
        void ClientUpdated (Client updatedClient);
        void ProjectUpdated (Project updatedProject);
        void TaskUpdated (GarlelioTask updatedTask);
        bool ProjectIsValidAndAssignedToAnyEntry (string projectId);
    }
}
