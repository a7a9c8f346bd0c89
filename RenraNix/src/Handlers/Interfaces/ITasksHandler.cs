/*
 * Declares per-project task handling. Tasks are loaded from the server or from existing entries,
 * loaded in pages, searched, saved as favorites, refreshed for a user and synced against time
 * entries. Search and favorite saving both take a Func<Task> that refreshes the tasks collection
 * view.
 */
using Garlelio.Shared.Handlers.Interfaces;using Garlelio.Shared.Model;
using RenraNix.ViewModels.Interfaces;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RenraNix.Handlers.Interfaces
{
    public interface ITasksHandler : ITimeTrackerViewModelAware
    {
        Task<string> AddOrUpdateTaskAsync (GarlelioTask task, IHttpErrorHandler httpErrorHandler = null);

        /// <summary>
        /// Needs the current task list and the current project along with the search text.
        /// </summary>
        Task<IEnumerable<object>> GetSearchResultAsync (string inputText,
                                              IList<GarlelioTask> currentTasksList,
                                              Project currentProject,
                                              Func<Task> refreshTasksCollectionView);

        Task<IEnumerable<GarlelioTask>> RefreshTasksListAsync (IList<GarlelioTask> tasks, User currentUser);
        /// <summary>
        /// The refresh callback is optional here and defaults to null.
        /// </summary>
        Task<bool> SaveFavoriteTasksAsync (IList<GarlelioTask> tasks, Func<Task> refreshTasksCollectionView = null);
        /// <summary>
        /// forceFetchTasksFromWeb defaults to false.
        /// </summary>
        Task LoadTasksForProjectAsync (Project project, bool forceFetchTasksFromWeb = false);
        void LoadTasksFromEntries (Project project, IList<TimeEntry> timeEntriesList);
        Task SyncTasksForProjectAsync (Project project, IList<TimeEntry> timeEntries);
        /// <summary>
        /// Takes an IProjectsHandler as a parameter along with the task id, project id and favorite
        /// flag.
        /// </summary>
        void UpdateFavoriteTask (string taskId, string projectId, bool isFavorite, IProjectsHandler projectsHandler);
        Task<bool> TrySyncFavoriteTaskAsync (GarlelioTask task);
        Task<List<GarlelioTask>> LoadMoreTasksAsync (Project project);
    }
}
