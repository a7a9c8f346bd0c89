/*
 * Keeps the workspace's in-memory project list, `Projects`, in step with the server and with the
 * offline cache. It loads projects in pages, merges search results and adds any project that time
 * entries or settings refer to. Favorite projects appear twice in the list: once as the regular
 * entry and once as a copy flagged `IsInFavoritesSection`, which most methods skip or treat apart.
 * Offline edits are marked with a `SaveOperation` and later pushed by `SyncProjectsAndTasksAsync`,
 * which also moves entries, tasks and the default-project setting from offline ids to server ids.
 * It also works out the default project for new regular and break entries, and clears a stored
 * default when that project can no longer be used.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using Garlelio.Shared.Model.Setting;
using RenraNix.Controls.Snackbar;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.ViewModels;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using LocalizationLanguage = Garlelio.Shared.Enums.Language;
using LocalizationStrings = RenraNix.Localization.LocalizationStrings;

namespace RenraNix.Handlers
{
    public class ProjectsHandler : RenraNixHandlerBase, IProjectsHandler, ITimeTrackerViewModelAware, ILanguageAware
    {
        /// <summary>
        /// Page size passed to the server search in `GetSearchResultAsync`, so one call can return
        /// up to 500 matches.
        /// </summary>
        private const int PAGE_SIZE_FOR_PROJECT_SEARCH = 500;
        /// <summary>
        /// Static, so it is shared by every instance of the handler: only one
        /// `SaveFavoriteProjectsAsync` pass edits the favorite copies at a time.
        /// </summary>
        private static readonly SemaphoreSlim _saveFavoriteProjectsSemaphore = new(1, 1);
        /// <summary>
        /// Static like the favorites semaphore; it makes each `LoadInitialProjectsAsync` call,
        /// background part included, finish before the next one starts.
        /// </summary>
        private static readonly SemaphoreSlim _projectsLoadingSemaphore = new(1, 1);
        /// <summary>
        /// Ids of projects whose favorite flag changed in `UpdateFavoriteProject`, each listed
        /// once. `SaveFavoriteProjectsAsync` drains the list, and `SyncProjectsAndTasksAsync`
        /// clears it.
        /// </summary>
        private readonly List<string> _favoriteProjectIdsToUpdate = [];
        private readonly ICustomFieldsHandler _customFieldsHandler;
        private readonly IHttpErrorHandler _httpErrorHandler;
        private readonly ISettingsHandler _settingsHandler;
        private readonly ILocalDataHandler _localDataHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly ITasksHandler _tasksHandler;
        /// <summary>
        /// Last page fetched by `GetProjectsSortedByClient`. `LoadInitialProjectsAsync` resets it
        /// to 1, and `LoadMoreProjectsAsync` increments it before each request.
        /// </summary>
        private int _currentProjectsPage = 1;
        /// <summary>
        /// Set once a later page comes back empty, so that `LoadMoreProjectsAsync` stops calling
        /// the server until `LoadInitialProjectsAsync` clears it.
        /// </summary>
        private bool _noMoreProjectsToLoad;

        /// <summary>
        /// `languageHandler` and `tasksHandler` are optional. Without a tasks handler the one on
        /// `TimeTrackerViewModel` is used, and without a language handler the no-project label is
        /// not refreshed on language change.
        /// </summary>
        public ProjectsHandler(IUserHandler UserHandler, ICustomFieldsHandler customFieldsHandler,
            IHttpErrorHandler httpErrorHandler, ISettingsHandler settingsHandler, ILocalDataHandler localDataHandler,
            IDispatcherWrapper dispatcherWrapper, ILanguageHandler languageHandler = null, ITasksHandler tasksHandler = null) : base(UserHandler)
        {
            _dispatcherWrapper = dispatcherWrapper;
            _customFieldsHandler = customFieldsHandler;
            _localDataHandler = localDataHandler;
            _httpErrorHandler = httpErrorHandler;
            _settingsHandler = settingsHandler;
            _tasksHandler = tasksHandler;
            Projects = [];
            languageHandler?.LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Raised when the configured default project for regular entries turns out to be unusable,
        /// both during initial loading and when a default is applied to an entry.
        /// </summary>
        public event Action DefaultProjectNoLongerAvailableDetected;

        public List<Project> Projects { get; set; }
        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        /// <summary>
        /// Prefers the injected tasks handler and otherwise falls back to the view model's; this is
        /// null when neither is set.
        /// </summary>
        private ITasksHandler TasksHandlerInstance => _tasksHandler ?? TimeTrackerViewModel?.TasksHandler;

        /// <summary>
        /// Creates the project when `IsNew()` reports it as new and replaces it otherwise. It
        /// resolves to the id from the server response, or null when the response is null. Without
        /// an active workspace it returns an empty string at once, and `SyncProjectAsync` treats
        /// that as a failed create.
        /// </summary>
        public Task<string> AddOrUpdateProjectAsync(Project project, IHttpErrorHandler httpErrorHandler = null)
        {
            if (string.IsNullOrEmpty(ViewModelBase.ActiveWorkspace?.id)) return Task.FromResult(string.Empty);
            return PerformHandlerActionWithResultAsync(async () => project.IsNew()
                ? (await UserHandler.PostProject(project, ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(
                        httpErrorHandler)))?.id
                : (await UserHandler.PutProject(project, ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(
                        httpErrorHandler)))?.id);
        }

        /// <summary>
        /// Sends only the fields that differ between `previous` and `updated`. With `previous` null
        /// every field is sent. It returns null for a null `updated` or no active workspace.
        /// </summary>
        public Task<Project> PatchProjectAsync(Project previous, Project updated, IHttpErrorHandler httpErrorHandler = null)
        {
            if (updated == null || string.IsNullOrEmpty(ViewModelBase.ActiveWorkspace?.id)) return Task.FromResult<Project>(null);
            return PerformHandlerActionWithResultAsync(async () =>
            {
                var request = BuildPatchRequest(previous, updated);
                // Nothing changed, so no request is sent and the caller gets its own `updated`
                // object back.
                if (!request.HasAnyChange) return updated;
                return await UserHandler.PatchProject(updated.id, request, ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(httpErrorHandler));
            });
        }

        /// <summary>
        /// Lists the projects a user may pick as default. It leaves out not-allowed projects and
        /// the no-project element.
        /// </summary>
        public List<Project> GetAvailableProjectsForDefaultProjectComboBox()
        {
            var activeWorkspace = ViewModelBase.ActiveWorkspace;
            if (Projects == null || Projects.Count <= 0 || activeWorkspace?.workspaceSettings == null) return [];
            var forceTasksEnabled = activeWorkspace.workspaceSettings?.forceTasks == true;
            // Only the second out value is used here. It decides whether a non-admin is limited
            // under forceTasks.
            ViewModelBase.CurrentUser.GetEntityCreationPerimssion(activeWorkspace, out _, out var isAdmin, out _);
            // When the workspace forces tasks, a project with `taskCount` 0 is dropped for such a
            // user, because an entry on it could not get a task.
            if (forceTasksEnabled && !isAdmin) return Projects.Where(x => x.IsAllowed && !x.IsEmptyElement() && x.taskCount > 0).ToList();
            return Projects.Where(x => x.IsAllowed && !x.IsEmptyElement()).ToList();
        }

        /// <summary>
        /// Builds a new no-project element on each call, with an empty id and a grey color. The
        /// label comes from `TimeTrackerViewModel`, which must be set.
        /// </summary>
        public Project GetNoProjectElement() =>
            new()
            {
                id = "",
                name = TimeTrackerViewModel.NoProjectLabelText,
                color = "#838383"
            };

        /// <summary>
        /// Resolves a project by id. It looks in `Projects` first, then on the server, then in the
        /// locally stored time entries. A project found in either of the last two places is
        /// appended to `Projects`, so later lookups hit the list. It returns null for a blank id or
        /// when all three miss.
        /// </summary>
        public Task<Project> GetProjectAndAddToGlobalListIfNotExists(string projectId)
        {
            if (string.IsNullOrWhiteSpace(projectId)) return Task.FromResult<Project>(null);
            // Returns the first match, without any server call, whenever the id is already in the
            // list.
            if (Projects?.FirstOrDefault(x => x.id == projectId) is { } project) return Task.FromResult(project);
            return PerformHandlerActionWithResultAsync(async () =>
            {
                // When there is no view model or the app is offline, the stored time entries are
                // the only source, and the project built from them is added to the list too.
                if (TimeTrackerViewModel == null || TimeTrackerViewModel.IsOffline) // no internet
                    return LoadProjectFromTimeEntriesList(_localDataHandler?.DataContainer?.Data?.timeEntriesList, projectId);
                // we force the update from the server
                var serverProject = await GetProjectByIdFromServerAsync(projectId);
                // A server miss or failure falls back to the copy held by a stored time entry,
                // when one exists.
                if (serverProject == null)
                    return LoadProjectFromTimeEntriesList(_localDataHandler?.DataContainer?.Data?.timeEntriesList, projectId);

                Projects?.Add(serverProject);
                return serverProject;
            });
        }

        /// <summary>
        /// Fetches one project by id when online. It strips the tasks that
        /// `RemoveInactiveOrNotAssignedTasks` removes for the current user and sets the client
        /// grouping labels. It returns null for an empty id, when offline, or when the server
        /// returns nothing. The project is not added to `Projects`.
        /// </summary>
        public Task<Project> GetProjectByIdFromServerAsync(string id) =>
            PerformHandlerActionWithResultAsync(async () =>
            {
                if (string.IsNullOrEmpty(id) || TimeTrackerViewModel.IsOffline) return null;

                var getProjectByIdTask = UserHandler.GetProjectById(id, ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CurrentUser?.id, ViewModelBase.CreateDefaultApiConfigData());

                var project = await getProjectByIdTask;
                if (project == null) return null;

                project.RemoveInactiveOrNotAssignedTasks(ViewModelBase.CurrentUser);
                project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                return project;
            });

        /// <summary>
        /// Same flow as `GetProjectByIdFromServerAsync`, but looked up by name. The name is passed
        /// through unchanged, so a caller that needs it URL-encoded must encode it first, as
        /// `SyncProjectAsync` does.
        /// </summary>
        public Task<Project> GetProjectByNameFromServerAsync(string projectName) =>
            PerformHandlerActionWithResultAsync(async () =>
            {
                if (string.IsNullOrEmpty(projectName) || TimeTrackerViewModel.IsOffline) return null;

                var getProjectByIdTask =
                    UserHandler.GetProjectByName(projectName, ViewModelBase.ActiveWorkspace?.id,
                        ViewModelBase.CreateDefaultApiConfigData());

                var project = await getProjectByIdTask;
                if (project == null) return null;

                project.RemoveInactiveOrNotAssignedTasks(ViewModelBase.CurrentUser);
                project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                return project;
            });

        /// <summary>
        /// Returns null for blank input. Offline, or when the server finds nothing, it filters
        /// `Projects` by a case-insensitive name match. Otherwise it merges the server results into
        /// `Projects` and returns those results. Either way `additionalFilter` is applied to what
        /// is returned.
        /// </summary>
        public async Task<IEnumerable<object>> GetSearchResultAsync(string inputText,
            Action<EnumerableChangedEventArgs<Project>> listModifiedAction = null, Predicate<Project> additionalFilter = null)
        {
            if (string.IsNullOrWhiteSpace(inputText)) return null;

            return await PerformHandlerActionWithResultAsync(async () =>
            {
                if (!TimeTrackerViewModel.IsOffline)
                {
                    var options = ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler);
                    var projects = await UserHandler.GetProjectsSearchedByUser(ViewModelBase.ActiveWorkspace?.id,
                        StringUtil.UrlEncode(inputText), options, PAGE_SIZE_FOR_PROJECT_SEARCH);
                    // An empty or failed server search still gives the user local matches. For
                    // example, "des" matches a project named "Design" here.
                    if (projects == null || projects.Count <= 0)
                        return Projects?.Where(proj => proj.name.Contains(inputText, StringComparison.OrdinalIgnoreCase))
                            ?.FilterEnumerable(additionalFilter);

                    var projectsToAdd = new List<Project>();
                    var hasModifiedExistingProject = false;
                    foreach (var project in projects)
                    {
                        project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                        // Server results are matched to existing entries by name and client name,
                        // not by id. A favorite copy can match as well, since it is not excluded
                        // here.
                        var existingProject = Projects.FirstOrDefault(x =>
                            x.name == project.name && x.clientName == project.clientName);
                        if (existingProject == null)
                        {
                            Projects?.Add(project);
                            projectsToAdd.Add(project);
                        }
                        else if (existingProject.PermissionDenied != project.PermissionDenied ||
                                 existingProject.archived != project.archived)
                        {
                            existingProject.PermissionDenied = project.PermissionDenied;
                            existingProject.archived = project.archived;
                            hasModifiedExistingProject = true;
                        }
                    }

                    // The callback receives the whole list plus only the newly added projects. It
                    // also runs when nothing was added but an existing project's state changed.
                    if (projectsToAdd.Count > 0 || hasModifiedExistingProject)
                        listModifiedAction?.Invoke(new EnumerableChangedEventArgs<Project>(Projects, projectsToAdd));

                    // The returned items are the server's instances, even for projects that
                    // already had a matching entry in `Projects`.
                    return projects?.FilterEnumerable(additionalFilter);
                }

                return Projects?.Where(proj => proj.name.Contains(inputText, StringComparison.OrdinalIgnoreCase))
                    ?.FilterEnumerable(additionalFilter);
            });
        }

        /// <summary>
        /// Replaces `Projects` with the first server page, or with the cached list when offline. It
        /// then does the slower enrichment on a thread-pool task and waits for it through a
        /// `TaskCompletionSource`. The loading semaphore is held until that work ends.
        /// </summary>
        public Task LoadInitialProjectsAsync(bool someProjectWasDeleted = false) => PerformHandlerActionWithoutResultAsync(async () =>
        {
            try
            {
                await _projectsLoadingSemaphore.WaitAsync();

                // Resetting paging here means a later `LoadMoreProjectsAsync` asks for page 2
                // again.
                _currentProjectsPage = 1;
                _noMoreProjectsToLoad = false;

                if (TimeTrackerViewModel.IsOffline)
                {
                    // Offline, the list is whatever the background step below last stored in
                    // `DataContainer.Projects`.
                    Projects = _localDataHandler.DataContainer.Projects;
                }
                else
                {
                    var options = ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler);
                    var projectsTask = UserHandler.GetProjectsSortedByClient(ViewModelBase.ActiveWorkspace?.id,
                        _currentProjectsPage, options).ConfigureAwait(false); // first page only
                    var projects = await projectsTask;
                    Projects = projects;
                }

                // this happens when no project; a failed first page or an empty cache leaves none
                if (Projects != null && !Projects.Any(x => x.IsEmptyElement()) && ViewModelBase.ActiveWorkspace.workspaceSettings != null)
                    Projects?.Insert(0, GetNoProjectElement());

                // Completed in the background task's finally block, so the await below always
                // returns even when the enrichment fails. Such failures are only logged, not
                // passed to the caller.
                var longRunningProjectLoadingTCS = new TaskCompletionSource();
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The order matters. Favorites and every project referred to by entries,
                        // the running entry and the default setting are added first. That way
                        // `RemoveDeletedProject` below only clears projects that are really
                        // missing from the list.
                        await SetupFavoriteProjectsAsync().ConfigureAwait(false);
                        // Each referred-to project that is not yet in the list costs a server call
                        // when online.
                        await LoadProjectsFromTimeEntriesListAsync(_localDataHandler.DataContainer.Data?.timeEntriesList).ConfigureAwait(false); // could need internet connection
                        await LoadProjectFromRunningEntryAsync().ConfigureAwait(false);
                        await LoadDefaultProjectForRegularEntriesAsync().ConfigureAwait(false);
                        if (someProjectWasDeleted)
                        {
                            // Clears the project, and for day containers the task too, on every
                            // entry whose project id is no longer in `Projects`.
                            RemoveDeletedProject(_localDataHandler.DataContainer.Data.timeEntriesList,
                                TimeTrackerViewModel.TimeEntries,
                                TimeTrackerViewModel.CurrentTimeEntry);

                            if (TimeTrackerViewModel.IsStarted)
                                TimeTrackerViewModel.UpdateDetailsForEntry(TimeTrackerViewModel.CurrentTimeEntry);
                        }

                        // Fills in missing client objects from the clients handler, which is
                        // null-safe here, and resets group names now that the list is complete.
                        SetValidClientsToProjects(TimeTrackerViewModel.ClientsHandler?.Clients, TimeTrackerViewModel);
                        // Custom fields are fetched only when they were already loaded, the app is
                        // online and the workspace is on the Pro plan. Otherwise they are set to
                        // an empty list.
                        if (_customFieldsHandler.WorkspaceCustomFields != null && !TimeTrackerViewModel.IsOffline &&
                            ViewModelBase.ActiveWorkspace.IsOnProPlan())
                            await _customFieldsHandler.LoadWorkspaceCustomFieldsFromServerAsync()
                                .ConfigureAwait(false); // this is expensive
                        else
                            _customFieldsHandler.WorkspaceCustomFields = [];

                        // Stores the enriched list, and this is what the offline branch above
                        // reads on the next load.
                        _localDataHandler.DataContainer.Projects = Projects; // this is expensive

                        if (someProjectWasDeleted) TimeTrackerViewModel.RenderEntries(); // UI-related operation
                    }
                    catch (Exception exception)
                    {
                        GarlelioLogger.AddError(exception, "LoadInitialProjectsAsnc long running task failed.");
                    }
                    finally
                    {
                        longRunningProjectLoadingTCS?.TrySetResult();
                    }
                });

                await longRunningProjectLoadingTCS.Task;
            }
            finally
            {
                _projectsLoadingSemaphore.ReleaseSafe();
            }
        });

        /// <summary>
        /// Fetches the next page and appends it to `Projects`, returning only the new items. For
        /// example, after an initial load the first call asks for page 2 and the next for page 3.
        /// It returns an empty list when offline, when a page comes back empty, or once paging has
        /// ended.
        /// </summary>
        public Task<List<Project>> LoadMoreProjectsAsync() =>
            PerformHandlerActionWithResultAsync(async () =>
            {
                if (TimeTrackerViewModel.IsOffline || _noMoreProjectsToLoad) return [];

                var projects = await UserHandler.GetProjectsSortedByClient(ViewModelBase.ActiveWorkspace?.id,
                    ++_currentProjectsPage, ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));
                // An empty or failed page ends paging until the next initial load.
                if (projects == null || projects.Count <= 0)
                {
                    _noMoreProjectsToLoad = true;
                    return [];
                }

                var addedProjects = new List<Project>();
                foreach (var project in projects)
                {
                    project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                    Projects.Add(project);
                    addedProjects.Add(project);
                }

                return addedProjects;
            });

        /// <summary>
        /// Makes sure every distinct project used by the given entries is in `Projects`. It
        /// resolves them one after another, by id. Null and empty lists are ignored.
        /// </summary>
        public async Task LoadProjectsFromTimeEntriesListAsync(List<TimeEntry> timeEntries)
        {
            if (timeEntries == null || timeEntries.Count <= 0) return;

            var projects = timeEntries.Where(x => x.project != null).Select(x => x.project).DistinctBy(x => x.id);
            if (projects == null) return;

            foreach (var project in projects) await GetProjectAndAddToGlobalListIfNotExists(project?.id);
        }

        /// <summary>
        /// Loads the entry's project into `Projects` before the details window needs it; a null
        /// entry or project gives a null id and does nothing.
        /// </summary>
        public async Task PrepareProjectForOpeningDetailsWindow(TimeEntry timeEntry) => await GetProjectAndAddToGlobalListIfNotExists(timeEntry?.project?.id);

        /// <summary>
        /// Detaches projects whose id is not in `Projects` from plain entries, from the running
        /// entry and from the day containers of period entries. Null lists are skipped by the
        /// null-conditional loop bounds.
        /// </summary>
        public void RemoveDeletedProject(IList<TimeEntry> timeEntries, IList<PeriodEntry> periodEntries, TimeEntry currentRunningEntry)
        {
            for (int i = 0; i < timeEntries?.Count; i++) RemoveDeletedProjectsFromEntry(timeEntries[i], Projects);
            RemoveDeletedProjectsFromEntry(currentRunningEntry, Projects);
            for (int i = 0; i < periodEntries?.Count; i++)
            {
                var periodEntry = periodEntries[i];
                for (int j = 0; j < periodEntry.days?.Count; j++)
                {
                    var dayEntry = periodEntry.days[j];
                    for (int k = 0; k < dayEntry.Entries?.Count; k++)
                    {
                        var timeEntryContainer = dayEntry.Entries[k];
                        // The id check matches favorite copies too, so a project that exists only
                        // as a copy still counts as present.
                        if (timeEntryContainer.Project != null &&
                            !Projects.Any(x => timeEntryContainer.Project.id == x.id))
                        {
                            timeEntryContainer.Project = null;
                            // The task belongs to the removed project, so it is cleared together
                            // with it.
                            timeEntryContainer.Task = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the queued favorite changes. For each queued id it rebuilds the favorites copy
        /// from the regular entry and, when online, sends the flag to the server. It returns false,
        /// leaving the queue untouched, when the workspace has project favorites off.
        /// </summary>
        public async Task<bool> SaveFavoriteProjectsAsync(Action refreshProjectsCollectionView)
        {
            if (ViewModelBase.ActiveWorkspace?.workspaceSettings == null || !ViewModelBase.ActiveWorkspace.workspaceSettings.projectFavorites)
                return false;
            try
            {
                await _saveFavoriteProjectsSemaphore.WaitAsync();

                foreach (var id in _favoriteProjectIdsToUpdate)
                {
                    // Only the regular entry is taken as the source; ids with no regular entry in
                    // the list are skipped.
                    var project = Projects?.FirstOrDefault(p => p.id == id && !p.IsInFavoritesSection);
                    if (project == null) continue;

                    var duplicate =
                        Projects?.FirstOrDefault(p => p.id == id && p.IsInFavoritesSection);
                    // The old copy is always removed, and a new one is added only when the project
                    // is still a favorite, so unfavoriting drops the copy.
                    if (duplicate != null) Projects.Remove(duplicate);
                    if (project.favorite)
                        Projects.Add(GetFavoriteDuplicate(project));

                    if (!TimeTrackerViewModel.IsOffline)
                        await UserHandler.UpdateFavoriteProject(project, ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CurrentUser.id,
                                ViewModelBase.CreateDefaultApiConfigData())
                                .ConfigureAwait(false);
                }

                if (_favoriteProjectIdsToUpdate.Count > 0)
                    refreshProjectsCollectionView?.Invoke();

                // Reached only when every item succeeded. After a failure the queue keeps its ids,
                // and they are handled again on the next call.
                _favoriteProjectIdsToUpdate.Clear();
                return true;
            }
            catch (Exception exception)
            {
                // HTTP errors reach the caller; every other error is logged and reported as false.
                if (exception is HttpWrapperException) throw;
                GarlelioLogger.AddError(exception);
                return false;
            }
            finally
            {
                _saveFavoriteProjectsSemaphore.ReleaseSafe();
            }
        }

        /// <summary>
        /// Sets project, billable flag and default task on a new entry from the default-project
        /// settings. Failures are logged and never thrown.
        /// </summary>
        public async Task SetDefaultProjectToTimeEntryAsync(TimeEntry timeEntry)
        {
            try
            {
                if (timeEntry == null) return;

                var result = await GetDefaultProjectResultForEntryAsync(timeEntry, ViewModelBase.ActiveWorkspace);

                var defaultProject = result.DefaultProject;
                // Only a regular entry warns the user; an unavailable break project just leaves
                // the entry without a project.
                if (result.IsForRegularEntry && result.StatusCode == DefaultProjectResult.PROJECT_NOT_AVAILABLE)
                {
                    DefaultProjectNoLongerAvailableDetected?.Invoke();
                    GarlelioWindow.TimeTrackerWindow?.snackbar?.ShowSnackbar(new SnackbarData(LocalizationStrings.DefaultProjectNoLongerAvailable,
                        null, null, null, TimeSpan.FromSeconds(5), false, true));
                }

                if (defaultProject == null || !defaultProject.IsAllowed)
                {
                    timeEntry.SetProject(null);
                }
                else
                {
                    // With forced tasks, a project with no tasks is refused when the second out
                    // value is false, so the entry is left without a project.
                    var needProject = ViewModelBase.ActiveWorkspace.workspaceSettings?.forceTasks == true;
                    ViewModelBase.CurrentUser.GetEntityCreationPerimssion(ViewModelBase.ActiveWorkspace,
                        out _, out var canCreateTasks, out _);

                    if (needProject && !canCreateTasks && defaultProject.taskCount == 0) timeEntry.SetProject(null);
                    else timeEntry.SetProject(defaultProject);
                }

                // Billable and task follow the project just chosen, so a null project keeps the
                // entry's current values.
                if (timeEntry.project != null)
                {
                    timeEntry.billable = timeEntry.project.billable;

                    // Tasks are loaded before the default task is picked, since the choice reads
                    // `project.tasks`.
                    if (TasksHandlerInstance != null) await TasksHandlerInstance.LoadTasksForProjectAsync(timeEntry.project);

                    timeEntry.task = TasksHandler.GetDefaultTask(timeEntry.project.tasks, _settingsHandler, ViewModelBase.CurrentUser);
                }

                // For a break entry, the configured break task replaces the default task chosen
                // above, when break settings name one.
                if (timeEntry.IsBreakEntry()) SetTaskForBreakEntry(timeEntry, timeEntry.project);
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, $"SetDefaultProjectToTimeEntryAsync failed for entry with description {timeEntry?.description} and id {timeEntry?.id}");
            }
        }

        /// <summary>
        /// Rebuilds the favorites section of `Projects`. Online, it drops all existing copies and
        /// sets each regular project's flag from the server's favorites, then appends favorites
        /// missing from the list. Offline, it only drops the copies and keeps the current flags.
        /// Either way a fresh copy is then added for each project flagged favorite.
        /// </summary>
        public async Task SetupFavoriteProjectsAsync()
        {
            if (Projects == null || ViewModelBase.ActiveWorkspace?.workspaceSettings?.projectFavorites != true) return;

            await PerformHandlerActionWithoutResultAsync(async () =>
            {
                var favoriteProjects = new List<Project>();
                if (!TimeTrackerViewModel.IsOffline)
                {
                    var favoriteProjectsTask = UserHandler.GetFavoriteProjects(
                        ViewModelBase.ActiveWorkspace?.id,
                        ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler)).ConfigureAwait(false);

                    favoriteProjects = await favoriteProjectsTask;
                    // The loop runs backwards so that `RemoveAt` does not shift items that have
                    // not been visited yet.
                    for (var i = Projects.Count - 1; i >= 0; i--)
                        if (Projects[i].IsInFavoritesSection)
                        {
                            Projects.RemoveAt(i);
                        }
                        else
                        {
                            // This also clears the flag on a project that is no longer a server
                            // favorite. For example, with list [A, B, copy of A] and server
                            // favorites {B}, the copy is removed, A becomes false and B becomes
                            // true.
                            Projects[i].favorite = favoriteProjects.Any(x => x.id == Projects[i].id);
                        }
                }
                else
                {
                    Projects.RemoveAll(x => x.IsInFavoritesSection);
                }

                // The offline branch leaves this list empty, so the loop does nothing there.
                foreach (var project in favoriteProjects ?? Enumerable.Empty<Project>())
                {
                    var duplicate = Projects?.FirstOrDefault(p => p.id == project.id);
                    if (duplicate == null)
                    {
                        project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                        Projects?.AddIfNotExists(project, (proj1, proj2) => proj1.id == proj2.id);
                    }
                    else
                    {
                        duplicate.favorite = true;
                    }
                }

                foreach (var vm in Projects) vm.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);

                // The favorites are copied to a list first, because adding to `Projects` while
                // enumerating it would throw.
                var projectsCopy = Projects?.Where(p => p.favorite).ToList();
                if (projectsCopy != null) foreach (var project in projectsCopy) Projects?.Add(GetFavoriteDuplicate(project));
            });
        }

        /// <summary>
        /// Gives each project except the no-project element its client object, matched by
        /// `clientId`, when it has an id but no object yet. Then it resets the grouping labels.
        /// </summary>
        public void SetValidClientsToProjects(IList<Client> clients, ITimeTrackerViewModel timeTrackerViewModel)
        {
            foreach (var project in Projects?.Where(proj => !proj.IsEmptyElement()))
            {
                if (!string.IsNullOrEmpty(project.clientId) && project.client == null)
                    project.client = clients != null ? clients.FirstOrDefault(c => c.id == project.clientId) : null;
                project.SetValidClient(timeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
            }
        }

        /// <summary>
        /// Pushes offline changes when online. Unsaved projects go through `SyncProjectAsync`, and
        /// saved projects that have tasks get their tasks synced. Favorite copies are skipped. Each
        /// project has its own try/catch, so one failure is logged and the rest still sync.
        /// </summary>
        public async Task SyncProjectsAndTasksAsync(IList<TimeEntry> timeEntries)
        {
            if (TimeTrackerViewModel.IsOffline) return;
            _favoriteProjectIdsToUpdate.Clear();
            // An index loop is used because `SyncProjectAsync` can replace `Projects[i]` in place,
            // which would break a foreach enumerator.
            for (var i = 0; i < Projects.Count; i++)
                try
                {
                    if (Projects[i].IsInFavoritesSection) continue;
                    if (Projects[i].IsUnsaved())
                    {
                        await SyncProjectAsync(Projects[i], timeEntries);
                        continue;
                    }

                    var tasks = Projects[i].tasks;
                    if (tasks != null && tasks.Count > 0) await TasksHandlerInstance.SyncTasksForProjectAsync(Projects[i], timeEntries);
                }
                catch (Exception ex)
                {
                    GarlelioLogger.AddError(ex);
                }
        }

        /// <summary>
        /// Sets the favorite flag on the regular entry and on its copy, and queues the id for
        /// `SaveFavoriteProjectsAsync`. Adding or removing the copy itself is left to that method.
        /// </summary>
        public void UpdateFavoriteProject(string projectId, bool isFavorite)
        {
            var project = Projects?.FirstOrDefault(p => p.id == projectId && !p.IsInFavoritesSection);
            try
            {
                if (project == null) return;
                project.favorite = isFavorite;

                var projectDuplicate = Projects?.FirstOrDefault(p => p.id == projectId && p.IsInFavoritesSection);
                if (projectDuplicate != null) projectDuplicate.favorite = isFavorite;
                if (!_favoriteProjectIdsToUpdate.Contains(project.id)) _favoriteProjectIdsToUpdate.Add(project.id);
                // Offline, the change is recorded on the project for the next sync. A pending
                // INSERT is kept, and only NONE is raised to UPDATE.
                if (TimeTrackerViewModel.IsOffline)
                {
                    project.NeedsFavoriteUpdate = true;
                    if (project.SaveOperation == SaveOperation.NONE) project.SaveOperation = SaveOperation.UPDATE;
                }
            }
            catch (Exception exception)
            {
                GarlelioLogger.AddError(exception, $"UpdateFavoriteProject failed for project with name {project?.name} and id {projectId}");
            }
        }

        /// <summary>
        /// Copies a renamed or edited client onto every project with that client id, regular
        /// entries and copies alike. Copies keep the Favorites group name.
        /// </summary>
        public void ClientUpdated(Client updatedClient)
        {
            if (Projects is not { Count: > 0 } || updatedClient == null) return;

            foreach (var proj in Projects.Where(x => x.clientId == updatedClient.id))
            {
                // NOTE: the regular project client object may be the same object as the one used in the favorites duplicate
                proj.client?.UpdateClientProperties(updatedClient);

                proj.clientName = updatedClient.name;
                proj.GroupName = proj.IsInFavoritesSection ? LocalizationStrings.Favorites : updatedClient.name;
            }
        }

        /// <summary>
        /// Applies server-side or user edits to both the regular entry and its copy. Offline, only
        /// the regular entry is marked for update, because the sync skips copies.
        /// </summary>
        public void ProjectUpdated(Project updatedProject)
        {
            if (Projects is not { Count: > 0 } || updatedProject == null) return;

            var projectsWithSameId = Projects.Where(x => x.id == updatedProject.id);
            if (projectsWithSameId == null || !projectsWithSameId.Any()) return;

            foreach (var proj in projectsWithSameId)
            {
                proj?.UpdateProjectProperties(updatedProject, TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
                if (!proj.IsInFavoritesSection && TimeTrackerViewModel.IsOffline)
                    proj?.SetSaveOperation(SaveOperation.UPDATE);
            }
        }

        /// <summary>
        /// Renames the matching task on the regular project; offline the task is marked for the
        /// next sync. Unknown projects or tasks are ignored.
        /// </summary>
        public void TaskUpdated(GarlelioTask updatedTask)
        {
            if (Projects is not { Count: > 0 } || updatedTask == null) return;

            var projectWithTask = Projects.FirstOrDefault(x => !x.IsInFavoritesSection && x.id == updatedTask.projectId);
            if (projectWithTask == null) return;

            var task = projectWithTask.tasks?.FirstOrDefault(x => x.id == updatedTask.id);
            if (task == null) return;

            task.name = updatedTask.name;
            if (TimeTrackerViewModel.IsOffline) task.SetSaveOperation(SaveOperation.UPDATE);
        }

        /// <summary>
        /// True only when the project is in memory, is allowed, and at least one stored entry uses
        /// it. Blank ids and unknown projects give false.
        /// </summary>
        public bool ProjectIsValidAndAssignedToAnyEntry(string projectId)
        {
            if (string.IsNullOrWhiteSpace(projectId)) return false;
            var projectOnMemory = Projects.FirstOrDefault(x => x.id == projectId);
            if (projectOnMemory == null || !projectOnMemory.IsAllowed) return false;
            return _localDataHandler.DataContainer.Data.AnyEntryContainsProject(projectId);
        }

        /// <summary>
        /// The no-project element, when present, sits at index 0. Replacing it makes the element
        /// take the label for the new language.
        /// </summary>
        public void LanguageChanged(LocalizationLanguage language)
        {
            if (Projects == null || Projects.Count == 0) return;

            if (Projects[0].IsEmptyElement()) Projects[0] = GetNoProjectElement();
        }

        /// <summary>
        /// Looks up the default project for regular entries during loading. When it is unavailable,
        /// the UI thread waits for the view model to load, raises the event and shows the snackbar
        /// a second later. That work is not awaited, so loading goes on meanwhile.
        /// </summary>
        private async Task LoadDefaultProjectForRegularEntriesAsync()
        {
            var result = await GetDefaultProjectResultForRegularEntryAsync();
            if (result.StatusCode == DefaultProjectResult.PROJECT_NOT_AVAILABLE)
                _dispatcherWrapper.InvokeAsync(Application.Current, async () =>
                {
                    // Polls `IsLoaded` with an interval argument of 25 so that the warning is not
                    // shown before the window exists.
                    await TaskUtil.WaitWhile(() => !TimeTrackerViewModel.IsLoaded, 25);

                    DefaultProjectNoLongerAvailableDetected?.Invoke();
                    await Task.Delay(1000);
                    GarlelioWindow.TimeTrackerWindow?.snackbar?.ShowSnackbar(new SnackbarData(LocalizationStrings.DefaultProjectNoLongerAvailable,
                        null, null, null, TimeSpan.FromSeconds(5), false, true));
                });
        }

        /// <summary>
        /// Makes sure the running entry's project is in the list, and detaches it when the user is
        /// no longer allowed to use it. A project that cannot be found at all is left on the entry.
        /// </summary>
        private async Task LoadProjectFromRunningEntryAsync()
        {
            if (Projects == null || !TimeTrackerViewModel.IsStarted) return;

            var projectFromRunningEntry = await GetProjectAndAddToGlobalListIfNotExists(TimeTrackerViewModel.CurrentTimeEntry.project?.id);
            if (projectFromRunningEntry is { IsAllowed: false })
            {
                TimeTrackerViewModel.CurrentTimeEntry.SetProject(null);
                await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
                    TimeTrackerViewModel.UpdateDetailsForEntry(TimeTrackerViewModel.CurrentTimeEntry));
            }
        }

        /// <summary>
        /// Builds a project from the first stored entry with that project id and appends it to
        /// `Projects`. The copy is marked permission-denied unless the user is an admin. It returns
        /// null when no entry has the id.
        /// </summary>
        private Project LoadProjectFromTimeEntriesList(List<TimeEntry> timeEntries, string projectId)
        {
            if (timeEntries == null || timeEntries.Count <= 0 || string.IsNullOrWhiteSpace(projectId)) return null;

            var projectFromMemory = timeEntries.FirstOrDefault(x => !string.IsNullOrEmpty(x.projectId) && x.projectId == projectId)?.project;
            if (projectFromMemory == null) return null;
            var project = new Project(projectFromMemory)
            {
                PermissionDenied = !ViewModelBase.CurrentUser.isAdmin
            };
            project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);
            Projects?.Add(project);
            return project;
        }

        /// <summary>
        /// Pushes one unsaved project. An INSERT is first matched by name and client against the
        /// server and otherwise created. An UPDATE is patched with every field. The server id then
        /// replaces the offline id in the default-project setting, the project's tasks and every
        /// entry that used it.
        /// </summary>
        private async Task SyncProjectAsync(Project project, IList<TimeEntry> timeEntries)
        {
            if (TimeTrackerViewModel.IsOffline || project.IsUnsaved() == false || project.IsInFavoritesSection) return;

            var originalId = project.id;
            var detectedSameProjectOnWeb = false;
            string newId;
            if (project.SaveOperation == SaveOperation.INSERT)
            {
                var encodedName = StringUtil.UrlEncode(project.name);
                var foundProject = await GetProjectByNameFromServerAsync(encodedName);
                // A server project with the same name and client, compared by id or by name, is
                // taken over instead of creating a second one.
                if (foundProject != null && AreClientsEqual(foundProject, project))
                {
                    detectedSameProjectOnWeb = true;
                    newId = foundProject.id;
                    // The local copy in the list is replaced by the server project.
                    Projects[Projects.IndexOf(project)] = foundProject;
                    project = foundProject;
                    await TasksHandlerInstance.LoadTasksForProjectAsync(project, true);
                }
                else
                {
                    newId = await AddOrUpdateProjectAsync(project);
                }
            }
            else if (project.SaveOperation == SaveOperation.UPDATE)
            {
                // Passing no previous value makes the patch send every field. It is sent even when
                // a favourite toggle is pending too, as the project may also have been edited.
                var response = await PatchProjectAsync(null, project);
                newId = response?.id ?? originalId;
            }
            else
            {
                newId = originalId;
            }

            // A failed create leaves the project unsaved with its offline id, to be retried on the
            // next sync.
            if (string.IsNullOrEmpty(newId)) return;

            // From here on, `newId` is the id the server knows, and `originalId` is still used to
            // find what referred to the old one.
            project.id = newId;

            // Moves the default-project setting to the new id. When the project is archived the
            // setting is emptied instead.
            if (_settingsHandler.LocalWorkspaceSettings.DefaultProject != null && _settingsHandler.LocalWorkspaceSettings.DefaultProject.Equals(originalId))
            {
                _settingsHandler.LocalWorkspaceSettings.DefaultProject = project.archived ? string.Empty : newId;
                _settingsHandler.UpdateLocalWorkspaceSettings();
            }

            // Tasks of a project taken over from the server were already loaded above. Otherwise
            // each local task gets the id of the server task with the same name, or is created.
            if (!detectedSameProjectOnWeb)
            {
                var tasksFromWeb = await UserHandler.GetTasks(project.id, ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData());

                foreach (var task in project.tasks ?? [])
                {
                    task.projectId = newId;
                    var existing = tasksFromWeb?.FirstOrDefault(x => x.name == task.name);
                    if (existing != null)
                        task.id = existing.id;
                    else
                        task.id = await TasksHandlerInstance.AddOrUpdateTaskAsync(task);
                    // Favorite-task sync runs for any non-INSERT project, and for a new project
                    // only for tasks marked favorite.
                    if (project.SaveOperation != SaveOperation.INSERT || task.favorite)
                    {
                        var favoriteTaskUpdated = await TasksHandlerInstance.TrySyncFavoriteTaskAsync(task);
                        if (favoriteTaskUpdated)
                            project.NeedsFavoriteUpdate = false;
                    }
                }
            }

            // Entries are matched on either their stored project id or their project object, since
            // either may still hold the offline id.
            foreach (var entry in timeEntries.Where(x => x.projectId == originalId || x.project?.id == originalId))
            {
                if (project.archived && !ViewModelBase.CurrentUser.isAdmin)
                    entry.SetProject(null);
                else
                    entry.SetProject(project);

                // The entry's task is swapped for the project's task with the same name, or null
                // when none matches.
                if (entry.task != null) entry.task = project.tasks?.FirstOrDefault(x => x.name == entry.task.name);
                // Saved entries whose project id changed are marked for update, unless a favorite
                // update is still pending on the project.
                if (!entry.IsUnsaved() && newId != originalId && !project.NeedsFavoriteUpdate) entry.SaveOperation = SaveOperation.UPDATE;
            }

            if (ShouldSyncFavoriteProject(project))
            {
                // Only the id and the favorite flag are sent, built on a fresh object.
                await UserHandler.UpdateFavoriteProject(new Project { id = newId, favorite = project.favorite },
                    ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CurrentUser.id,
                    ViewModelBase.CreateDefaultApiConfigData());
                project.NeedsFavoriteUpdate = false;
            }

            project.SaveOperation = SaveOperation.NONE;
        }

        /// <summary>
        /// Break entries use the workspace's break project when one is configured. If that project
        /// cannot be found or is not allowed, the result is PROJECT_NOT_AVAILABLE tagged as BREAK.
        /// Every other entry uses the regular default.
        /// </summary>
        private async Task<DefaultProjectResult> GetDefaultProjectResultForEntryAsync(TimeEntry timeEntry, Workspace activeWorkspace)
        {
            if (timeEntry == null) return new DefaultProjectResult(DefaultProjectResult.ENTRY_NOT_FOUND);

            var defaultBreakProjectId = activeWorkspace?.workspaceSettings?.breakSettings?.defaultBreakEntities?.projectId;
            if (timeEntry.IsBreakEntry() && !string.IsNullOrWhiteSpace(defaultBreakProjectId))
            {
                var project = await GetProjectAndAddToGlobalListIfNotExists(defaultBreakProjectId);
                if (project?.IsAllowed == true)
                    return new DefaultProjectResult(project) { EntryType = "BREAK" };

                return new DefaultProjectResult(DefaultProjectResult.PROJECT_NOT_AVAILABLE) { EntryType = "BREAK" };
            }

            return await GetDefaultProjectResultForRegularEntryAsync();
        }

        /// <summary>
        /// Resolves the default for regular entries from the local workspace settings. A specific
        /// project or the last-used one is turned into a result. When the project cannot be used,
        /// the option is switched off. Once past the enabled check, the settings are saved on every
        /// path, including exceptions.
        /// </summary>
        private async Task<DefaultProjectResult> GetDefaultProjectResultForRegularEntryAsync()
        {
            var settingsDefaultProjectEnabledAndOptionNotNull = _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled && _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption != null;
            if (!settingsDefaultProjectEnabledAndOptionNotNull) return new DefaultProjectResult(DefaultProjectResult.DEFAULT_NOT_ENABLED); // this is not enabled

            try
            {
                switch (_settingsHandler.LocalWorkspaceSettings.DefaultProjectOption.Value)
                {
                    // An unset id is reported apart from an unusable one. An id that no longer
                    // resolves to an allowed project disables the default altogether.
                    case DefaultProjectOption.SpecificProject:
                        var defaultId = _settingsHandler.LocalWorkspaceSettings.DefaultProject;
                        if (string.IsNullOrEmpty(defaultId)) return new DefaultProjectResult(DefaultProjectResult.EMPTY_DEFAULT_PROJECT);
                        var defaultProject = await GetProjectAndAddToGlobalListIfNotExists(defaultId);
                        if (defaultProject != null && defaultProject.IsAllowed) return new DefaultProjectResult(defaultProject);

                        _settingsHandler.LocalWorkspaceSettings.DefaultProject = null;
                        _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = null;
                        _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled = false;
                        return new DefaultProjectResult(DefaultProjectResult.PROJECT_NOT_AVAILABLE);
                    case DefaultProjectOption.LastUsedProject:
                        // Offline, the last-used id is valid only if it is allowed and still used
                        // by a stored entry. A blank id passes the first check but then fails the
                        // memory lookup, so it also ends as PROJECT_NOT_AVAILABLE.
                        if (TimeTrackerViewModel.IsOffline)
                        {
                            if (!string.IsNullOrWhiteSpace(_settingsHandler.LocalWorkspaceSettings.LastUsedProject) &&
                                !ProjectIsValidAndAssignedToAnyEntry(_settingsHandler.LocalWorkspaceSettings.LastUsedProject))
                            {
                                _settingsHandler.LocalWorkspaceSettings.LastUsedProject = null;
                                _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = null;
                                _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled = false;
                                return new DefaultProjectResult(DefaultProjectResult.PROJECT_NOT_AVAILABLE);
                            }

                            var projectFromMemory = Projects?.FirstOrDefault(x => x.id == _settingsHandler.LocalWorkspaceSettings.LastUsedProject);
                            if (projectFromMemory is { IsAllowed: true }) return new DefaultProjectResult(projectFromMemory); // if it was found on the memory, there is no need to load from server, project was already loaded from the list

                            _settingsHandler.LocalWorkspaceSettings.LastUsedProject = null;
                            _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = null;
                            _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled = false;
                            return new DefaultProjectResult(DefaultProjectResult.PROJECT_NOT_AVAILABLE);
                        }

                        // Online, the server decides the last-used project. A miss disables the
                        // option but keeps the stored id.
                        var lastUsedProject = await UserHandler.GetLastUsedProject(ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CreateDefaultApiConfigData());
                        if (lastUsedProject == null)
                        {
                            _settingsHandler.LocalWorkspaceSettings.DefaultProjectOption = null;
                            _settingsHandler.LocalWorkspaceSettings.IsDefaultProjectEnabled = false;
                            return new DefaultProjectResult(DefaultProjectResult.PROJECT_NOT_AVAILABLE);
                        }

                        // The server's project is added when missing, so later id lookups find it.
                        if (!Projects.Any(x => x.id == lastUsedProject.id))
                            Projects.Add(lastUsedProject);
                        _settingsHandler.LocalWorkspaceSettings.LastUsedProject = lastUsedProject.id;
                        return new DefaultProjectResult(lastUsedProject);
                    default:
                        return new DefaultProjectResult(DefaultProjectResult.DEFAULT_NOT_ENABLED);
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, $"GetDefaultProjectResultForRegularEntryAsync failed");
                return new DefaultProjectResult(DefaultProjectResult.PROJECT_NOT_AVAILABLE);
            }
            finally
            {
                _settingsHandler.UpdateLocalWorkspaceSettings();
            }
        }

        /// <summary>
        /// Two projects count as having the same client when their client ids match or, failing
        /// that, their client names match. For example, client ids "1" and "2" with the same client
        /// name are still equal.
        /// </summary>
        internal static bool AreClientsEqual(Project proj1, Project proj2)
        {
            if (StringUtil.AreEqual(proj1?.clientId, proj2?.clientId)) return true;
            return StringUtil.AreEqual(proj1?.clientName, proj2?.clientName);
        }

        /// <summary>
        /// Puts into the request each field that differs, or every field when `previous` is null.
        /// For example, with the same name and color "#fff" changed to "#000", only color is set.
        /// Billable is sent only when billable is visible in the UI. A null clientId is sent as an
        /// empty string rather than left out.
        /// </summary>
        internal static PatchProjectRequest BuildPatchRequest(Project previous, Project updated)
        {
            var request = new PatchProjectRequest();
            if (updated == null) return request;

            if (previous == null || !StringUtil.AreEqual(previous.name, updated.name))
                request.name = updated.name;
            if (previous == null || !StringUtil.AreEqual(previous.clientId, updated.clientId))
                request.clientId = updated.clientId ?? string.Empty;
            if (previous == null || !StringUtil.AreEqual(previous.color, updated.color))
                request.color = updated.color;
            if (ViewModelBase.BillableVisible && (previous == null || previous.billable != updated.billable))
                request.billable = updated.billable;

            return request;
        }

        /// <summary>
        /// Returns a new Project built from the given one and flagged as a favorites copy, grouped
        /// under Favorites; a null input gives null.
        /// </summary>
        internal static Project GetFavoriteDuplicate(Project project)
        {
            if (project == null) return null;
            return new Project(project)
            {
                GroupName = LocalizationStrings.Favorites,
                IsInFavoritesSection = true
            };
        }

        /// <summary>
        /// Projects without a color use the `PlaceholderTextColor` resource. Any other value is
        /// parsed as a color string such as "#838383", and ConvertFromString throws on a string it
        /// can't parse.
        /// </summary>
        internal static SolidColorBrush GetProjectColor(Project project)
        {
            if (project == null || string.IsNullOrEmpty(project.color))
                return (SolidColorBrush)Application.Current.Resources["PlaceholderTextColor"];
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(project.color));
        }

        /// <summary>
        /// True only when a favorite change is pending and the workspace has project favorites on.
        /// For a project being inserted, it is also true only when the project is a favorite.
        /// </summary>
        internal static bool ShouldSyncFavoriteProject(Project project)
        {
            if (project == null || !project.NeedsFavoriteUpdate || ViewModelBase.ActiveWorkspace?.workspaceSettings?.projectFavorites != true) return false;
            if (project.SaveOperation == SaveOperation.INSERT && !project.favorite) return false;

            return true;
        }

        /// <summary>
        /// Clears the entry's project when its id is missing from `projects`; null entries or lists
        /// are ignored.
        /// </summary>
        private static void RemoveDeletedProjectsFromEntry(TimeEntry timeEntry, IList<Project> projects)
        {
            if (timeEntry == null || projects == null) return;
            if (timeEntry.project != null && !projects.Any(x => timeEntry.project.id == x.id)) timeEntry.SetProject(null);
        }

        /// <summary>
        /// Outcome of a default-project lookup: the project, a status code, and whether it came
        /// from the break or the regular rule.
        /// </summary>
        private class DefaultProjectResult
        {
            public const int SUCCESS_STATUS_CODE = 0;
            public const int DEFAULT_NOT_ENABLED = 1;
            public const int PROJECT_NOT_AVAILABLE = 2;
            public const int ENTRY_NOT_FOUND = 3;
            public const int EMPTY_DEFAULT_PROJECT = 3;

            public DefaultProjectResult(Project defaultProject, int statusCode = SUCCESS_STATUS_CODE)
            {
                DefaultProject = defaultProject;
                StatusCode = statusCode;
            }

            public DefaultProjectResult(int statusCode) => StatusCode = statusCode;

            public Project DefaultProject { get; set; }
            public int StatusCode { get; set; }

            /// <summary>
            /// A blank entry type counts as regular, and the default value is "REGULAR", so only
            /// results tagged "BREAK" fail this test.
            /// </summary>
            public bool IsForRegularEntry =>
                string.IsNullOrWhiteSpace(EntryType) || EntryType.Equals("REGULAR", StringComparison.InvariantCultureIgnoreCase);

            public bool IsForBreakEntry =>
                !string.IsNullOrWhiteSpace(EntryType) && EntryType.Equals("BREAK", StringComparison.InvariantCultureIgnoreCase);

            public string EntryType { get; set; } = "REGULAR";
        }

        /// <summary>
        /// Picks the break task configured for the workspace from the project's tasks. If an id is
        /// configured but not found among them, the task becomes null. When task billability is on,
        /// the entry's billable flag follows the chosen task.
        /// </summary>
        private static void SetTaskForBreakEntry(TimeEntry timeEntry, Project project)
        {
            var workspaceSettings = ViewModelBase.ActiveWorkspace.workspaceSettings;
            if (workspaceSettings?.breakSettings?.defaultBreakEntities?.taskId != null &&
                project?.tasks != null)
            {
                var taskId = workspaceSettings.breakSettings.defaultBreakEntities.taskId;
                timeEntry.task = project.tasks.FirstOrDefault(x => x.id.Equals(taskId));
            }

            if (timeEntry.task == null)
                return;

            if (workspaceSettings != null && workspaceSettings.taskBillableEnabled)
                timeEntry.billable = timeEntry.task.billable;
        }
    }
}
