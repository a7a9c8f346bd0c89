/*
 * Backs the time entry details window. It takes one or more input entries, edits the first one
 * through bound properties and commands, and on a successful save copies that entry's fields onto
 * the others and returns the whole list. Project, task, tag and custom field data come from
 * handler instances taken from the time tracker view model. Choosing a project reloads its tasks,
 * clears the custom field values and may pick a task automatically, while tag checks are kept in
 * step between the Tags list and Entry.tags. InitializeAsync must run with the DetailsView window
 * before most members work, and when save validation is on the OK button stays disabled until
 * IsOkButtonEnabled passes.
 */
using RenraNix.Commands;
using RenraNix.Controls;
using RenraNix.Controls.Base;
using RenraNix.Controls.ComboBoxes;
using RenraNix.DispatcherWrapper;
using RenraNix.Extensions;
using RenraNix.Handlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View;
using RenraNix.View.EntityEditors;
using RenraNix.View.Modals;
using RenraNix.View.Modals.Base;
using RenraNix.ViewData;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.EntityEditors;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Enums;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

#nullable disable

namespace RenraNix.ViewModels
{
    public partial class DetailsViewModel : ResultProducerViewModelBase<DetailsViewInputData, DetailsViewOutputData>, IDetailsViewModel, IDurationChangedListener, IThemeAware, ILanguageAware, IAccountSettingsChangedListener
    {

        #region Fields
        readonly IClientsHandler _clientsHandler;
        readonly ICustomFieldsHandler _customFieldsHandler;
        readonly IDataAnalyticsHandler _dataAnalyticsHandler;
        readonly IHttpErrorHandler _httpErrorHandler;
        readonly IProjectsHandler _projectsHandler;
        readonly ITagsHandler _tagsHandler;
        readonly ITasksHandler _tasksHandler;
        readonly ITimeEntryHandler _timeEntryHandler;
        readonly IUserHandler _userHandler;
        readonly ILocalDataHandler _localDataHandler;
        readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Raw task creation permission stored by CheckEntityCreationPermissions.
        /// IsCreateTasksEnabled combines it with the selected project, admin status and project
        /// manager roles, so bindings should use that property rather than this field.
        /// </summary>
        bool _isCreateTasksEnabled;
        /// <summary>
        /// False while RefreshStartEndDurationPickersAsync rebuilds the duration controls. During
        /// that time the OK button stays disabled and OnDurationChanged ignores events from
        /// half-built controls. The finally block of that method sets it back to true, even after
        /// an early return or an error.
        /// </summary>
        bool _startEndDurationControlsInitialized = false;

        /// <summary>
        /// Local date, in EntryTimeZone, on which the input entries start. Changing it through
        /// SelectedDate moves every input entry to the new date.
        /// </summary>
        DateTime? _selectedDate;
        Project _selectedProject;
        GarlelioTask _selectedTask;
        /// <summary>
        /// Backing list for Tasks. RefreshTasksListAsync writes this field directly because going
        /// through the Tasks setter would start yet another refresh.
        /// </summary>
        ObservableCollection<GarlelioTask> _tasks;
        /// <summary>
        /// The CommunityToolkit attribute turns this field into a bindable Entry property that
        /// raises change notifications. The constructor sets it to InputEntries[0].
        /// </summary>
        [ObservableProperty] TimeEntry _entry;
        /// <summary>
        /// Results shown under the description box; RefreshTimeEntrySearchAsync replaces the whole
        /// list.
        /// </summary>
        [ObservableProperty] List<TimeEntrySearchResult> _searchEntries = new();
        [ObservableProperty] bool _isCreateProjectEnabled;
        [ObservableProperty] bool _isCreateTagsEnabled;
        /// <summary>
        /// Replaced as a whole, never edited in place. Each new view starts without grouping or
        /// sorting, so RefreshProjectsListCollectionViewGroups has to run after every replacement.
        /// </summary>
        [ObservableProperty] ListCollectionView _projectsListCollectionView;
        [ObservableProperty] string _subtitleText;
        [ObservableProperty] ObservableCollection<GarlelioTag> _tags;
        [ObservableProperty] string _titleText;
        [ObservableProperty] string _totalDuration;
        #endregion

        #region Constructor
        /// <summary>
        /// Most handlers are taken from timeTrackerViewModel, so this window works on the same
        /// handler instances as the time tracker. InputEntries must contain at least one entry,
        /// because index 0 is read without a check.
        /// </summary>
        public DetailsViewModel(DetailsViewInputData inputData, ITimeTrackerViewModel timeTrackerViewModel,
            IUserHandler userHandler, IDataAnalyticsHandler dataAnalyticsHandler, IDispatcherWrapper dispatcherWrapper,
            IHttpErrorHandler httpErrorHandler, ILocalDataHandler localDataHandler, Action<DialogResult<DetailsViewOutputData>> callback) : base(inputData, callback)
        {
            Title = "Garlelio - " + LocalizationStrings.DetailsTitle;
            TimeTrackerViewModel = timeTrackerViewModel;
            _localDataHandler = localDataHandler;
            _dispatcherWrapper = dispatcherWrapper;
            _projectsHandler = timeTrackerViewModel.ProjectsHandler;
            _tagsHandler = timeTrackerViewModel.TagsHandler;
            _clientsHandler = timeTrackerViewModel.ClientsHandler;
            _timeEntryHandler = timeTrackerViewModel.TimeEntryHandler;
            _customFieldsHandler = timeTrackerViewModel.CustomFieldsHandler;
            _httpErrorHandler = httpErrorHandler; ;
            _dataAnalyticsHandler = dataAnalyticsHandler;
            _tasksHandler = timeTrackerViewModel.TasksHandler;
            _userHandler = userHandler;

            Entry = inputData.InputEntries[0];
            TitleText = inputData.Title;
            SubtitleText = inputData.Subtitle;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Created on first read and cached in _editProjectCommand. A parameter that is not a
        /// Project is ignored. The editor opens as a modal owned by the details window, and its
        /// task is discarded, so the command returns before the editor closes.
        /// </summary>
        public ICommand EditProjectCommand
        {
            get
            {
                return _editProjectCommand ?? (_editProjectCommand = new RenraNix.Commands.RelayCommand((param) =>
                {
                    if (param is not Project project) return;

                    ProjectEditorView projectEditorView = new(new ProjectEditorViewModel(this,
                        _projectsHandler, _timeEntryHandler, _clientsHandler, _userHandler, _localDataHandler, _dataAnalyticsHandler, _httpErrorHandler, _dispatcherWrapper, project))
                    {
                        Owner = GarlelioWindow.DetailsWindow
                    };
                    _ = projectEditorView.ShowModalAsync();
                }));
            }
        }

        /// <summary>
        /// Same pattern as EditProjectCommand, for a GarlelioTask parameter; it is cached in
        /// _editTaskCommand.
        /// </summary>
        public ICommand EditTaskCommand
        {
            get
            {
                return _editTaskCommand ?? (_editTaskCommand = new RenraNix.Commands.RelayCommand((param) =>
                {
                    if (param is not GarlelioTask garlelioTask) return;

                    TaskEditorView taskEditorView = new(new TaskEditorViewModel(this, _tasksHandler, _projectsHandler, _userHandler, _timeEntryHandler, _httpErrorHandler, _dispatcherWrapper, garlelioTask))
                    {
                        Owner = GarlelioWindow.DetailsWindow
                    };
                    _ = taskEditorView.ShowModalAsync();
                }));
            }
        }

        /// <summary>
        /// Same pattern again, for a GarlelioTag parameter. IsEditTagVisible shows the button only
        /// to admins.
        /// </summary>
        public ICommand EditTagCommand
        {
            get
            {
                return _editTagCommand ?? (_editTagCommand = new RenraNix.Commands.RelayCommand((param) =>
                {
                    if (param is not GarlelioTag garlelioTag) return;

                    TagEditorView tagEditorView = new(new TagEditorViewModel(this, _tagsHandler, _userHandler, _httpErrorHandler, _dispatcherWrapper, _timeEntryHandler, garlelioTag))
                    {
                        Owner = GarlelioWindow.DetailsWindow
                    };
                    _ = tagEditorView.ShowModalAsync();
                }));
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The RelayCommand attribute exposes this method as CreateProjectCommand. It opens an
        /// empty project editor owned by the details window and does not wait for it to close.
        /// </summary>
        [RelayCommand]
        public void CreateProject()
        {
            ProjectEditorViewModel saveProjectViewModel = new(this, _projectsHandler, _timeEntryHandler, _clientsHandler, _userHandler, _localDataHandler, _dataAnalyticsHandler, _httpErrorHandler, _dispatcherWrapper);
            ProjectEditorView saveProjectView = new(saveProjectViewModel)
            {
                Owner = GarlelioWindow.DetailsWindow
            };
            _ = saveProjectView.ShowModalAsync();
        }

        /// <summary>
        /// Exposed as CreateTagCommand; it opens an empty tag editor without waiting for it.
        /// </summary>
        [RelayCommand]
        public void CreateTag()
        {
            TagEditorViewModel saveTagViewModel = new(this, _tagsHandler, _userHandler, _httpErrorHandler, _dispatcherWrapper, _timeEntryHandler);
            TagEditorView saveTagView = new(saveTagViewModel)
            {
                Owner = GarlelioWindow.DetailsWindow
            };
            _ = saveTagView.ShowModalAsync();
        }

        [RelayCommand]
        public void CreateTask()
        {
            // A task needs a project, so nothing opens while no project is chosen, and the
            // placeholder "no project" element counts as no project here.
            if (SelectedProject is null || SelectedProject.IsEmptyElement()) return;

            TaskEditorViewModel saveTaskViewModel = new(this, _tasksHandler, _projectsHandler, _userHandler, _timeEntryHandler, _httpErrorHandler, _dispatcherWrapper);
            TaskEditorView saveTaskView = new(saveTaskViewModel)
            {
                Owner = GarlelioWindow.DetailsWindow
            };
            _ = saveTaskView.ShowModalAsync();
        }

        /// <summary>
        /// Exposed as CloseCommand, because the toolkit drops the Async suffix from the command
        /// name.
        /// </summary>
        [RelayCommand]
        async Task CloseAsync() => await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);

        /// <summary>
        /// Picks one of three paths. A running entry is discarded through the time tracker, which
        /// shows its own question. An entry with missing required fields is confirmed here, then
        /// the window closes and the entry is taken off the error entries list. Any other entry is
        /// deleted by id through the time tracker. The discard path and a cancelled delete return
        /// early; the other paths bring back the time tracking window at the end.
        /// </summary>
        [RelayCommand]
        async Task DeleteDiscardAsync()
        {
            if (Entry.IsRunning())
            {
                await TimeTrackerViewModel.DiscardAsync(GarlelioWindow.DetailsWindow, LocalizationStrings.DiscardQuestionExtended);
                return;
            }
            else if (Entry.HasMissingRequiredFields)
            {
                DialogResult<bool> deleteQuestionDialog = await new InfoModal(LocalizationStrings.DeleteTitle, LocalizationStrings.DeleteQuestion, LocalizationStrings.Delete, "Garlelio", true)
                {
                    Owner = GarlelioWindow.DetailsWindow
                }.ShowModalAsync();

                // A cancelled dialog or a false result leaves both the entry and the window as
                // they are.
                if (deleteQuestionDialog.Cancelled || !deleteQuestionDialog.Result)
                {
                    return;
                }

                await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.DETAILS);
                _timeEntryHandler.RemoveEntryFromErrorEntriesList(Entry);
                TimeTrackerViewModel.UpdateDataManager(true);
            }
            else
            {
                await TimeTrackerViewModel.DeleteAsync(Entry.id, GarlelioWindow.DetailsWindow);
            }
            await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
        }

        /// <summary>
        /// Runs when a previous entry is picked from the description search. Its project is
        /// selected with the full project change handling, so tasks are reloaded and custom fields
        /// are reset. Its task is then set without the task billability rule. Finally the billable
        /// flag is taken from the search result. Any other item type is ignored.
        /// </summary>
        [RelayCommand]
        async Task DescriptionSelectionConfirmedAsync(object selectedItem)
        {
            if (selectedItem is TimeEntrySearchResult timeEntrySearchResult)
            {
                await SetSelectedProjectAsync(_projectsHandler.Projects?.FirstOrDefault(x => x.id.Equals(timeEntrySearchResult.projectId)), true);
                // Runs after the project change, so SelectedProject.tasks already holds that
                // project's loaded tasks. A project or task that cannot be found gives null, and
                // the setters turn null into the placeholder element when it heads its list.
                await SetSelectedTaskAsync(SelectedProject?.tasks?.FirstOrDefault(x => x.id == timeEntrySearchResult.taskId), false);
                ChangeBillability(timeEntrySearchResult.billableBasedOnCurrentTaskAndProject, SelectedProject);
            }
        }

        /// <summary>
        /// The project view is rebuilt only when the handler returns at least one new project.
        /// Errors are logged and not rethrown.
        /// </summary>
        [RelayCommand]
        async Task LoadMoreProjectsAsync()
        {
            try
            {
                ICollection<Project> loadedProjects = await _projectsHandler.LoadMoreProjectsAsync();

                if (loadedProjects != null && loadedProjects.Count > 0)
                {
                    RefreshProjectsListCollectionView();
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        [RelayCommand]
        async Task LoadMoreTagsAsync()
        {
            try
            {
                ICollection<GarlelioTag> loadedTags = await _tagsHandler.LoadMoreTagsAsync();

                if (loadedTags == null || loadedTags.Count <= 0) return;

                foreach (GarlelioTag tag in loadedTags)
                {
                    // Each loaded tag is added as a new GarlelioTag instance, so IsChecked values
                    // set in this window live on different objects from the handler's list.
                    Tags.Add(new GarlelioTag(tag));
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        [RelayCommand]
        async Task LoadMoreTasksAsync()
        {
            try
            {
                // The handler is given SelectedProject. The list is then rebuilt from
                // SelectedProject.tasks, not from loadedTasks, so it shows everything the project
                // now holds. Assigning a new collection to Tasks also starts
                // RefreshTasksListAsync.
                ICollection<GarlelioTask> loadedTasks = await _tasksHandler.LoadMoreTasksAsync(SelectedProject);

                if (loadedTasks == null || loadedTasks.Count <= 0) return;

                ObservableCollection<GarlelioTask> newTasks = new();
                foreach (GarlelioTask task in SelectedProject.tasks ?? [])
                {
                    newTasks.Add(task);
                }

                Tasks = newTasks;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        [RelayCommand]
        void ProjectFavoriteClicked(object projectItem)
        {
            if (projectItem is not Project project) return;

            // Toggles the favorite flag by sending the opposite of the project's current value.
            _projectsHandler.UpdateFavoriteProject(project.id, !project.favorite);
        }

        /// <summary>
        /// Full project change handling, run by the project combo box or by SetSelectedProjectAsync
        /// when asked. If the new item matches the previous one, nothing happens. No project means
        /// the entry's project, tasks and task are cleared and billable is set to false. A real
        /// project sets billability, loads its tasks, sets the project and client name on the
        /// entry, rebuilds Tasks and picks a task. Either way the custom field controls are
        /// rendered again at the end. Errors are logged.
        /// </summary>
        [RelayCommand]
        async Task ProjectSelectionChangedAsync(ComboBoxSelectionChangedArgs selectionChangedArgs)
        {
            try
            {
                if (AreTwoModelsTheSame(selectionChangedArgs.CurrentSelectedItem, selectionChangedArgs.PreviousSelectedItem)) return;

                Project selectedProject = selectionChangedArgs.CurrentSelectedItem as Project;
                // Values entered for the previous project's custom fields are dropped before
                // anything else. The render call at the end builds the controls for the new
                // project.
                Entry.customFieldValues = new List<CustomFieldRequest>();

                // Both null and the placeholder "no project" element count as no project.
                if (IsNullOrEmptyElement(selectedProject))
                {
                    Entry.SetProject(null);
                    Tasks = new ObservableCollection<GarlelioTask>();
                    await SetSelectedTaskAsync(null);
                    ChangeBillability(false, null);
                }
                else
                {
                    // Only the project's billable flag applies here. The later
                    // SetSelectedTaskAsync calls use the default false argument, so task
                    // billability is not applied on this path.
                    ChangeBillability(selectedProject.billable, selectedProject);

                    // Tasks are loaded for the project first, and then from the locally stored
                    // time entries, before Tasks is rebuilt from selectedProject.tasks.
                    await _tasksHandler.LoadTasksForProjectAsync(selectedProject);
                    _tasksHandler.LoadTasksFromEntries(selectedProject, _localDataHandler.DataContainer.Data.timeEntriesList);
                    Entry.SetProject(selectedProject);

                    if (selectedProject.client is not null && Entry.project is not null)
                    {
                        Entry.project.clientName = selectedProject.client.name;
                    }

                    ObservableCollection<GarlelioTask> newTasks = new();
                    foreach (GarlelioTask task in selectedProject.tasks ?? [])
                    {
                        newTasks.Add(task);
                    }
                    Tasks = newTasks;

                    // When tasks are required and exactly one real task is active and assigned to
                    // the current user, that task is chosen. For example, one such task plus two
                    // that fail the check picks it, while two such tasks pick none. In every other
                    // case the selection is cleared, which the SelectedTask setter maps to the
                    // placeholder when it is first in the list.
                    if (IsTaskRequired)
                    {
                        IEnumerable<GarlelioTask> availableTasks = Tasks.Where(x => !x.IsEmptyElement() && x.IsTaskActiveAndAssignedToUser(CurrentUser));

                        if (availableTasks != null && availableTasks.Count() == 1)
                        {
                            await SetSelectedTaskAsync(availableTasks.ElementAt(0));
                        }
                        else
                        {
                            await SetSelectedTaskAsync(null);
                        }
                    }
                    else
                    {
                        await SetSelectedTaskAsync(null);
                    }
                }

                await _customFieldsHandler.SetupAndRenderCustomFieldsForEntryAsync(Entry, GarlelioWindow.DetailsWindow?.spCustomFields);
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        /// <summary>
        /// Toggles the tag: a checked tag gets unchecked and an unchecked tag gets checked.
        /// OnTagsUIItemClicked also calls this and passes null as the previous item.
        /// </summary>
        [RelayCommand]
        void TagSelectionChanged(ComboBoxSelectionChangedArgs selectionChangedArgs)
        {
            if (selectionChangedArgs.CurrentSelectedItem is not GarlelioTag tag) return;

            if (tag.IsChecked)
            {
                DecheckTag(tag);
            }
            else
            {
                CheckTag(tag);
            }
        }

        [RelayCommand]
        void TaskFavoriteClicked(object taskItem)
        {
            if (taskItem is not GarlelioTask task) return;

            _tasksHandler.UpdateFavoriteTask(task.id, SelectedProject?.id, !task.favorite, _projectsHandler);
        }

        /// <summary>
        /// The task's billable flag replaces the project's only when the workspace enables task
        /// billability and a real task was picked. Picking the placeholder keeps the current value.
        /// </summary>
        [RelayCommand]
        void TaskSelectionChanged(ComboBoxSelectionChangedArgs selectionChangedArgs)
        {
            if (selectionChangedArgs.CurrentSelectedItem is not GarlelioTask task) return;

            WorkspaceSettings workspaceSettings = ActiveWorkspace.workspaceSettings;
            if (workspaceSettings is not null && workspaceSettings.taskBillableEnabled && !task.IsEmptyElement())
            {
                ChangeBillability(task.billable, SelectedProject);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The handler runs the callback after saving favorites. The callback rebuilds the project
        /// view and selects the same project again. Setting null first makes the setter raise
        /// change events, since it returns early when the value is unchanged, so the combo box
        /// binds to the item in the new view.
        /// </summary>
        public async Task<bool> SaveFavoriteProjectsAsync()
        {
            return await _projectsHandler.SaveFavoriteProjectsAsync(() =>
            {
                Project currentProject = GetSelectedProject();
                RefreshProjectsListCollectionView();

                // Reached only when nothing was selected before. If index 0 is the placeholder,
                // the null assignment maps back to it and changes nothing, so the placeholder
                // stays selected. If index 0 is a real project, that project is selected briefly
                // and the selection is then cleared, with notifications raised both times.
                if (currentProject is null && ProjectsListCollectionView?.GetElementAtSafe(0) is Project noProject)
                {
                    SelectedProject = noProject;
                    SelectedProject = null;
                    return;
                }

                SelectedProject = null;
                SelectedProject = currentProject;
            });
        }

        public async Task<bool> SaveFavoriteTasksAsync()
        {
            // RefreshTasksListAsync is passed as the callback, so the task list is rebuilt through
            // the handler after the save.
            return await _tasksHandler.SaveFavoriteTasksAsync(Tasks, RefreshTasksListAsync);
        }

        /// <summary>
        /// Runs on the application dispatcher because it replaces a view the UI is bound to. When
        /// projects are required, empty elements are filtered out so "no project" cannot be chosen.
        /// When the list is empty or null it is passed on unchanged.
        /// </summary>
        public void RefreshProjectsListCollectionView()
        {
            _dispatcherWrapper.Invoke(Application.Current, () =>
            {
                if (IsProjectRequired)
                {
                    List<Project> projects = _projectsHandler.Projects;
                    if (projects != null && projects.Count > 0)
                    {
                        ProjectsListCollectionView = new ListCollectionView(_projectsHandler.Projects?.Where(x => !x.IsEmptyElement())?.ToList());
                    }
                    else
                    {
                        ProjectsListCollectionView = new ListCollectionView(_projectsHandler.Projects);
                    }
                }
                else
                {
                    ProjectsListCollectionView = new ListCollectionView(_projectsHandler.Projects);
                }

                RefreshProjectsListCollectionViewGroups();
            });
        }

        /// <summary>
        /// Clears both description lists before adding new ones, so repeated calls such as the one
        /// in LanguageChanged do not stack duplicates. Items are grouped by GroupName, and the keys
        /// SortGroupName and name are handed to SetupSortDescriptions.
        /// </summary>
        public void RefreshProjectsListCollectionViewGroups()
        {
            ProjectsListCollectionView.GroupDescriptions.Clear();
            ProjectsListCollectionView.SortDescriptions.Clear();
            ProjectsListCollectionView.GroupDescriptions?.Add(new PropertyGroupDescription("GroupName"));
            ProjectsListCollectionView.SetupSortDescriptions("SortGroupName", "name");
        }

        /// <summary>
        /// Marks both the given tag and its match in Tags (found by IsEqualTo) as checked, because
        /// the caller may pass either instance. The tag is added to Entry.tags only if no tag with
        /// the same name is already there, so the name is the duplicate key. When Entry.tags is
        /// null, nothing is added.
        /// </summary>
        public void CheckTag(GarlelioTag tag)
        {
            if (tag is null) return;

            tag.IsChecked = true;
            GarlelioTag tagInTags = Tags.FirstOrDefault(x => x.IsEqualTo(tag));
            if (tagInTags is not null)
            {
                tagInTags.IsChecked = true;
            }

            if (Entry.tags is not null && !Entry.tags.Any(x => x.name == tag.name))
            {
                Entry.tags.Add(tag);
            }
        }

        /// <summary>
        /// Mirrors CheckTag. The entry's copy is found by name rather than by reference, because
        /// Entry.tags can hold different instances from the ones in Tags.
        /// </summary>
        public void DecheckTag(GarlelioTag tag)
        {
            if (tag is null) return;

            tag.IsChecked = false;
            GarlelioTag tagInTimeEntry = Entry.tags?.FirstOrDefault(x => x.name == tag.name);
            GarlelioTag tagInTags = Tags.FirstOrDefault(x => x.IsEqualTo(tag));

            if (tagInTags is not null)
            {
                tagInTags.IsChecked = false;
            }

            if (tagInTimeEntry is not null)
            {
                Entry.tags?.Remove(tagInTimeEntry);
            }
        }

        public Project GetSelectedProject() => SelectedProject;

        public GarlelioTask GetSelectedTask() => SelectedTask;

        /// <summary>
        /// Moves checked tags to the top. OrderByDescending on a bool puts true first, and LINQ
        /// ordering is stable, so the earlier order holds within each group. A new collection is
        /// assigned so the bound list refreshes.
        /// </summary>
        public Task OnTagsDropDownOpenedAsync()
        {
            if (Tags is null || Tags.Count <= 0) return Task.CompletedTask;

            Tags = new ObservableCollection<GarlelioTag>(Tags.OrderByDescending(x => x.IsChecked).ToList());

            return Task.CompletedTask;
        }

        public async Task OnTasksDropDownClosedAsync()
        {
            // Skipped when the workspace turns project favorites off or no task list exists. A
            // null workspaceSettings does not match the pattern, so saving still runs in that
            // case. Projects are saved before tasks.
            if (ActiveWorkspace.workspaceSettings is { projectFavorites: false } || Tasks is null) return;

            await SaveFavoriteProjectsAsync();
            await SaveFavoriteTasksAsync();
        }

        /// <summary>
        /// The handler builds a new sequence from _tasks for CurrentUser, and the result is copied
        /// into a fresh collection. It is stored in the backing field with a manual change
        /// notification, which bypasses the Tasks setter and its own refresh call, so no loop
        /// starts.
        /// </summary>
        public async Task RefreshTasksListAsync()
        {
            IEnumerable<GarlelioTask> newTasks = await _tasksHandler.RefreshTasksListAsync(_tasks, CurrentUser);

            ObservableCollection<GarlelioTask> observableCollection = new();
            foreach (GarlelioTask task in newTasks)
            {
                observableCollection.Add(task);
            }
            _tasks = observableCollection;
            OnPropertyChanged(nameof(Tasks));
        }

        public async Task RefreshTimeEntrySearchAsync(string descriptionInput)
        {
            // Blank input keeps the previous results. Errors give an empty list, since [] is
            // passed to PerformMethodSafeAsync as the fallback value.
            if (string.IsNullOrWhiteSpace(descriptionInput)) return;

            SearchEntries = await MethodHelpers.PerformMethodSafeAsync(async () =>
            {
                return await _timeEntryHandler.SearchForTimeEntriesAsync(descriptionInput);
            }, []);
        }

        /// <summary>
        /// Rebuilds the tag chips on the details window's dispatcher. It clears the panel, hides
        /// the scroll viewer when the entry has no tags, adds one TagControlView per tag, and then
        /// notifies NoTagsAreSelected because the count may have changed. It does nothing when the
        /// entry has no tag list or the window is gone.
        /// </summary>
        public async Task RenderSelectedTagsAsync()
        {
            if (Entry?.tags is null) return;

            await _dispatcherWrapper.InvokeAsync(GarlelioWindow.DetailsWindow, () =>
            {
                DetailsView detailsView = GarlelioWindow.DetailsWindow;
                if (detailsView is null)
                    return;

                detailsView.wpTags.Children.Clear();
                detailsView.tagsScrollViewer.Visibility = Entry.tags is { Count: > 0 } ? Visibility.Visible : Visibility.Collapsed;

                foreach (GarlelioTag tag in Entry.tags)
                {
                    detailsView.wpTags.Children.Add(new TagControlView(tag, this));
                }

                OnPropertyChanged(nameof(NoTagsAreSelected));
            });
        }

        /// <summary>
        /// Only sets the selection unless callProjectSelectionChanged is true. In that case the
        /// full change handling runs with the previous value, so choosing the same project again
        /// does nothing there. The raw argument is passed on, not the placeholder the setter may
        /// store in its place.
        /// </summary>
        public async Task SetSelectedProjectAsync(Project project, bool callProjectSelectionChanged = false)
        {
            Project oldValue = SelectedProject;
            SelectedProject = project;

            if (callProjectSelectionChanged)
            {
                await ProjectSelectionChangedAsync(new ComboBoxSelectionChangedArgs(oldValue, project));
            }
        }

        /// <summary>
        /// Task version of SetSelectedProjectAsync. It runs synchronously and returns a completed
        /// task.
        /// </summary>
        public Task SetSelectedTaskAsync(GarlelioTask task, bool callTaskSelectionChanged = false)
        {
            GarlelioTask oldValue = SelectedTask;
            SelectedTask = task;

            if (callTaskSelectionChanged)
            {
                TaskSelectionChanged(new ComboBoxSelectionChangedArgs(oldValue, task));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The task permission goes into a plain field, so its change is raised by hand. The other
        /// two go into generated properties, which notify on their own.
        /// </summary>
        public void CheckEntityCreationPermissions()
        {
            CurrentUser.GetEntityCreationPerimssion(ActiveWorkspace, out bool isCreateProjectEnabled, out bool isCreateTasksEnabled, out bool isCreateTagEnabled);
            IsCreateProjectEnabled = isCreateProjectEnabled;
            _isCreateTasksEnabled = isCreateTasksEnabled;
            IsCreateTagsEnabled = isCreateTagEnabled;
            OnPropertyChanged(nameof(IsCreateTasksEnabled));
        }

        /// <summary>
        /// Search function handed to the project combo box. Whenever the handler reports results
        /// through the callback, the whole project view is rebuilt.
        /// </summary>
        async Task<IEnumerable<object>> ProjectsSearchAsync(string input) => await MethodHelpers.PerformMethodSafeAsync(async () =>
        {
            return await _projectsHandler.GetSearchResultAsync(input, args =>
            {
                RefreshProjectsListCollectionView();
            });
        });

        /// <summary>
        /// New results are appended to Tags as fresh instances; a null list adds nothing. Tags that
        /// are already in the list are not removed.
        /// </summary>
        async Task<IEnumerable<object>> TagsSearchAsync(string input) => await MethodHelpers.PerformMethodSafeAsync(async () =>
        {
            return await _tagsHandler.GetSearchResultAsync(input, args =>
            {
                if (args.NewList == null) return;

                foreach (GarlelioTag tag in args.NewList)
                {
                    Tags.Add(new GarlelioTag(tag));
                }
            });
        });

        /// <summary>
        /// The handler receives the current list, the project and the refresh callback, and it does
        /// the filtering.
        /// </summary>
        async Task<IEnumerable<object>> TasksSearchAsync(string input) => await MethodHelpers.PerformMethodSafeAsync(async () =>
        {
            return await _tasksHandler.GetSearchResultAsync(input, Tasks, SelectedProject, RefreshTasksListAsync);
        });

        /// <summary>
        /// Every billability change goes through here, so CanChangeBillability, given the project
        /// and BillableVisible, can block it.
        /// </summary>
        void ChangeBillability(bool billable, Project selectedProject)
        {
            if (!Entry.CanChangeBillability(selectedProject, BillableVisible))
                return;

            Entry.billable = billable;
        }

        /// <summary>
        /// Time zone: EntryTimeZone is recomputed, then the date is set to null and back. The
        /// second assignment passes the setter's equality check and moves each entry so that its
        /// local date in the new zone is the selected date; nothing happens if no date was set.
        /// Date format: only the picker text is redrawn. Time format: every start/end/duration
        /// control refreshes itself.
        /// </summary>
        public void OnAccountSettingChanged(AccountSettingField accountSettingField)
        {
            if (accountSettingField == AccountSettingField.TimeZone)
            {
                EntryTimeZone = Entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings);
                DateTime? previousDate = SelectedDate;
                SelectedDate = null;
                SelectedDate = previousDate;
            }
            else if (accountSettingField == AccountSettingField.DateFormat)
            {
                CustomDatePicker datePicker = GarlelioWindow.DetailsWindow?.DatePicker;
                if (datePicker is null || SelectedDate is null) return;

                datePicker.DisplayText = SelectedDate.Value.ToString((CurrentUser?.settings?.dateFormat).GetValidDateFormat(), CultureInfo.InvariantCulture);
            }
            else if (accountSettingField == AccountSettingField.TimeFormat)
            {
                StackPanel spStartEndControls = GarlelioWindow.DetailsWindow?.startEndDurationControlsStack;
                if (spStartEndControls is null) return;

                foreach (object child in spStartEndControls.Children)
                {
                    if (child is StartEndDurationControl startEndDurationControl)
                    {
                        startEndDurationControl.RefreshControl();
                    }
                }
            }
        }

        /// <summary>
        /// Static, so CurrentUser must be a static member here. Invariant culture is used, so any
        /// month or day names come out in English whatever the app language is.
        /// </summary>
        static void SetDisplayText(CustomDatePicker datePicker, DateTime dateTime)
        {
            datePicker.DisplayText = dateTime.ToString((CurrentUser?.settings?.dateFormat).GetValidDateFormat(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rules are checked in a fixed order and the check stops at the first failure. Each
        /// failing field rule raises its own property so the view can mark that field. With
        /// SaveButtonValidationEnabled off, the button is always enabled. It also stays disabled
        /// while the duration controls are rebuilding, while custom field controls are invalid, and
        /// after any exception.
        /// </summary>
        protected override bool IsOkButtonEnabled(object state)
        {
            try
            {
                if (!InputData.SaveButtonValidationEnabled) return true;

                if (IsDescriptionEmpty)
                {
                    OnPropertyChanged(nameof(IsDescriptionEmpty));
                    return false;
                }

                if (IsSelectedProjectNull)
                {
                    OnPropertyChanged(nameof(IsSelectedProjectNull));
                    return false;
                }

                if (IsSelectedTaskNull)
                {
                    OnPropertyChanged(nameof(IsSelectedTaskNull));
                    return false;
                }

                if (NoTagsAreSelected)
                {
                    OnPropertyChanged(nameof(NoTagsAreSelected));
                    return false;
                }

                if (!_startEndDurationControlsInitialized)
                {
                    return false;
                }

                if (!_customFieldsHandler.AreCurrentCustomFieldControlsValid())
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return false;
            }
        }

        /// <summary>
        /// Custom field values are read from the panel into Entry first. The description is then
        /// validated, and the handler may replace it through the callback. Only when validation
        /// passes are Entry's fields copied onto the other entries. For example, with three
        /// entries, entries 1 and 2 get the copy, while entry 0 is Entry itself. The output always
        /// lists every input entry, and the bool tells the base class whether saving may go ahead.
        /// </summary>
        protected override async Task<Tuple<DetailsViewOutputData, bool>> PrepareResultAsync()
        {
            DetailsView detailsView = GarlelioWindow.DetailsWindow;
            IEnumerable<ICustomFieldControl> customFieldControls = await CustomFieldsHandler.GetCustomFieldControlsFromPanelAsync(detailsView?.spCustomFields, _dispatcherWrapper);
            _customFieldsHandler.PopulateCustomFieldValuesForEntry(Entry, customFieldControls);

            bool canProceedSave = true;
            Action<string> assignNewDescription = (string newDescription) => Description = newDescription;
            if (!await _timeEntryHandler.ValidateTimeEntryDescription(Description, detailsView, null, assignNewDescription, 3000))
            {
                canProceedSave = false;
            }

            if (canProceedSave && InputData.InputEntries is { Count: > 1 })
            {
                for (int i = 1; i < InputData.InputEntries.Count; i++)
                {
                    _timeEntryHandler.CopyProperties(Entry, InputData.InputEntries[i]);
                }
            }

            DetailsViewOutputData outputData = new()
            {
                OutputEntries = InputData.InputEntries.ToList()
            };

            return new Tuple<DetailsViewOutputData, bool>(outputData, canProceedSave);
        }

        /// <summary>
        /// The order matters. The time zone is set before the date, tags are loaded before
        /// projects, and LoadProjectsAsync fills Tasks before the task is picked. The duration
        /// controls are started without waiting, so base initialization may run while they are
        /// still being added, and _startEndDurationControlsInitialized keeps OK disabled until they
        /// are done. A window that is not a DetailsView is logged and skipped.
        /// </summary>
        public override async Task InitializeAsync(Window window)
        {
            try
            {
                if (window is not DetailsView detailsView)
                {
                    GarlelioLogger.AddWarning($"{nameof(DetailsViewModel)}.{nameof(InitializeAsync)} cannot be initialized as detailsview is null");
                    return;
                }

                if (detailsView.DatePicker is not null)
                {
                    // For non-admins, every date from a fixed early start up to the workspace lock
                    // date is blacked out. The SelectedDate setter reads BlackoutDates[0] to
                    // enforce the same limit.
                    if (!CurrentUser.isAdmin)
                    {
                        if (ActiveWorkspace.workspaceSettings.lockTimeEntries is not null)
                        {
                            detailsView.DatePicker.BlackoutDates.Add(new CalendarDateRange(new DateTime(1900, 1, 1), (DateTime)ActiveWorkspace.workspaceSettings.lockTimeEntries));
                        }
                    }
                }
                else
                {
                    GarlelioLogger.AddWarning($"{nameof(DetailsViewModel)}.{nameof(InitializeAsync)} date picker is null");
                }

                EntryTimeZone = Entry.GetEntryTimeZone(ActiveWorkspace?.workspaceSettings);
                CheckEntityCreationPermissions();
                await LoadTagsAsync();
                await LoadProjectsAsync();

                // The matching item from Tasks is selected so the combo box gets the same
                // instance; when Tasks is empty, the entry's own task object is used. If no match
                // is found, null results, and because the setter writes the selection back,
                // Entry.task is cleared.
                if (Entry is { task: not null, project.tasks: not null })
                {
                    await SetSelectedTaskAsync(Tasks is { Count: > 0 } ? Tasks.FirstOrDefault(task => task.id == Entry.task.id) : Entry.task);
                }
                else
                {
                    await SetSelectedTaskAsync(null);
                }

                // _selectedDate is still null, so the setter's shifting logic runs. Every input
                // entry is moved to the first entry's local date and keeps its own time of day. A
                // date inside the blackout range is not stored.
                SelectedDate = TimeZoneUtil.ConvertFromUtc(Entry.timeInterval.start, EntryTimeZone);
                _ = RefreshStartEndDurationPickersAsync(detailsView);
                await _customFieldsHandler.SetupAndRenderCustomFieldsForEntryAsync(Entry, detailsView.spCustomFields);
                await base.InitializeAsync(window);
                return;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        /// <summary>
        /// When the window was opened from the auto tracker, the time tracking window is not
        /// brought back.
        /// </summary>
        public override async Task OnClosedAsync(bool closeFromTitleBar)
        {
            await base.OnClosedAsync(closeFromTitleBar);
            if (!FromAutoTracker)
            {
                await GarlelioWindow.RestoreGarlelioWindowAsync(GarlelioWindowEnum.TIME_TRACKING);
            }
        }

        /// <summary>
        /// Returns early when the handler has no projects, which leaves ProjectsListCollectionView
        /// null. The view is built before a selection is made so the setter can map null to the
        /// placeholder at index 0. The entry's project is matched by id so the combo box gets the
        /// handler's instance. Tasks load as they do in ProjectSelectionChangedAsync, but without
        /// billability, custom field or automatic task changes.
        /// </summary>
        async Task LoadProjectsAsync()
        {
            if (_projectsHandler?.Projects == null) return;

            RefreshProjectsListCollectionView();

            if (Entry.project == null)
            {
                await SetSelectedProjectAsync(null);
            }
            else
            {
                await SetSelectedProjectAsync(_projectsHandler.Projects?.FirstOrDefault(p => p.id == Entry.project.id));
                await _tasksHandler.LoadTasksForProjectAsync(SelectedProject);
                _tasksHandler.LoadTasksFromEntries(SelectedProject, _localDataHandler.DataContainer.Data.timeEntriesList);
                Tasks = new(SelectedProject?.tasks ?? []);
            }
        }

        /// <summary>
        /// Builds this window's tag list from unchecked new instances of the handler's tags. The
        /// handler then marks the ones the entry carries, and the chips are drawn.
        /// </summary>
        public async Task LoadTagsAsync()
        {
            List<GarlelioTag> addedTag = _tagsHandler.Tags.Select(x => new GarlelioTag(x) { IsChecked = false }).ToList();
            _tagsHandler.CheckTagsFromEntry(addedTag, Entry);
            ObservableCollection<GarlelioTag> newTags = new();
            foreach (GarlelioTag tag in addedTag)
            {
                newTags.Add(tag);
            }

            Tags = newTags;
            await RenderSelectedTagsAsync();
        }

        /// <summary>
        /// Rebuilds one StartEndDurationControl per input entry and sums their durations into
        /// TotalDuration. Whatever happens, the finally block marks the controls as ready and asks
        /// WPF to requery its commands, so the OK button is evaluated again.
        /// </summary>
        public async Task RefreshStartEndDurationPickersAsync(DetailsView detailsView = null)
        {
            try
            {
                _startEndDurationControlsInitialized = false;

                detailsView ??= GarlelioWindow.DetailsWindow;
                if (detailsView is null)
                {
                    GarlelioLogger.AddWarning("RefreshStartEndDurationPickers - DetailsView is null");
                    return;
                }

                if (detailsView.startEndDurationControlsStack is null)
                {
                    GarlelioLogger.AddWarning("RefreshStartEndDurationPickers - DetailsView.startEndDurationControlsStack is null");
                    return;
                }

                detailsView.startEndDurationControlsStack.Children.Clear();

                TimeSpan totalDuration = TimeSpan.Zero;
                // More than 10 entries, for example 11, uses
                // ApplicationIdleForceInvokeDispatcherData for each add; 10 or fewer use the
                // default call data.
                DispatcherCallData startEndDurationControlRenderDispatcherData = InputData.InputEntries.Count > 10 ? DispatcherCallData.ApplicationIdleForceInvokeDispatcherData : DispatcherCallData.DefaultDispatcherCallData;
                for (int i = 0; i < InputData.InputEntries.Count; i++)
                {
                    // The lambda captures the loop variable i. This works only because each call
                    // is awaited, and has run, before i moves on.
                    await _dispatcherWrapper.InvokeAsync(detailsView, () =>
                    {
                        InputData.InputEntries[i].UpdateDuration();
                        totalDuration += InputData.InputEntries[i].GetDuration();
                        // Only windows opened for AT_ADD listen for duration changes, which
                        // matches when TotalDurationVisible is true. The last control gets no
                        // bottom margin.
                        detailsView.startEndDurationControlsStack.Children.Add(new StartEndDurationControl()
                        {
                            DateAwareObject = this,
                            EntryDurationChangedListener = InputData.OpeningReason == DetailsWindowOpeningReason.AT_ADD ? this : null,
                            EndTimeIsReadonly = InputData.EndTimeIsReadonly,
                            TimeEntry = InputData.InputEntries[i],
                            Margin = i == InputData.InputEntries.Count - 1 ? new(0) : new Thickness(0, 0, 0, 10)
                        });
                    }, startEndDurationControlRenderDispatcherData);
                }

                // More than 5 controls moves both panels 10 units in from the right edge.
                if (InputData.InputEntries.Count > 5)
                {
                    detailsView.startEndDurationControlsStack.Margin = new Thickness(0, 0, 10, 0);
                    detailsView.DateAndTotalDurationGrid.Margin = new Thickness(0, 10, 10, 5);
                }

                // The first total uses GetDuration after UpdateDuration, while later updates in
                // UpdateTotalForInputEntries use GetCalculatedDuration.
                TotalDuration = totalDuration.FormatTimeSpan(DurationFormat, NumberFormat, ":");
                if (SelectedDate is not null)
                {
                    SetDisplayText(detailsView.DatePicker, (DateTime)SelectedDate);
                }
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
            finally
            {
                _startEndDurationControlsInitialized = true;
                _ = _dispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested, DispatcherCallData.DefaultForceInvokeDispatcherCallData);
            }
        }

        public void ThemeChanged(string theme)
        {
            // The project colour brush depends on the theme, so it is read again.
            OnPropertyChanged(nameof(ProjectColorForeground));
        }

        /// <summary>
        /// The title, and every property that builds on localized strings, is raised again. The
        /// placeholder project and task that head their lists are renamed to the label in the new
        /// language. Groups and sorting are rebuilt after the renames.
        /// </summary>
        public void LanguageChanged(Language language)
        {
            InputData.Title = DetailsWindowHandler.GetTitleForEditEntry(Entry);
            TitleText = InputData.Title;
            Title = "Garlelio - " + LocalizationStrings.DetailsTitle;

            OnPropertyChanged(nameof(CreateProjectCustomLabel));
            OnPropertyChanged(nameof(CreateTaskCustomLabel));
            OnPropertyChanged(nameof(CancelButtonText));
            OnPropertyChanged(nameof(DeleteDiscardButtonText));
            OnPropertyChanged(nameof(DescriptionWatermark));
            OnPropertyChanged(nameof(ProjectWatermark));
            OnPropertyChanged(nameof(TagWatermark));
            OnPropertyChanged(nameof(TaskWatermark));
            OnPropertyChanged(nameof(DatePickerLanguage));

            Project project = ProjectsListCollectionView is { Count: > 0 } ? ProjectsListCollectionView.GetItemAt(0) as Project : null;
            if (project is not null && project.IsEmptyElement())
            {
                project.name = TimeTrackerViewModel.NoProjectLabelText;
            }

            GarlelioTask task = Tasks is { Count: > 0 } ? Tasks[0] : null;
            if (task is not null)
            {
                GarlelioTask garlelioTask = task;
                if (garlelioTask.IsEmptyElement())
                {
                    garlelioTask.name = TimeTrackerViewModel.NoTaskLabel;
                }
            }

            RefreshProjectsListCollectionViewGroups();
        }

        public void RefreshPlaceholders()
        {
            OnPropertyChanged(nameof(DescriptionWatermark));
            OnPropertyChanged(nameof(ProjectWatermark));
            OnPropertyChanged(nameof(TagWatermark));
            OnPropertyChanged(nameof(TaskWatermark));
        }

        public void OnDurationChanged(TimeSpan newDuration)
        {
            // Ignored while the controls are being built. newDuration is not used; the total is
            // recomputed from all entries instead.
            if (!_startEndDurationControlsInitialized) return;

            UpdateTotalForInputEntries();
        }

        /// <summary>
        /// Sums every input entry's calculated duration. For example, 30 min, 45 min and 1 h give a
        /// 2 h 15 min TimeSpan, which is formatted with ":" as the separator.
        /// </summary>
        void UpdateTotalForInputEntries()
        {
            TimeSpan timeSpan = TimeSpan.Zero;
            for (int i = 0; i < InputData.InputEntries.Count; i++)
            {
                timeSpan += InputData.InputEntries[i].GetCalculatedDuration();
            }

            TotalDuration = timeSpan.FormatTimeSpan(DurationFormat, NumberFormat, ":");
        }

        /// <summary>
        /// Empty when no project or only the placeholder is selected.
        /// </summary>
        public string ProjectsComboBoxDisplayText
        {
            get
            {
                if (SelectedProject is not null && !SelectedProject.IsEmptyElement())
                {
                    return SelectedProject.GetComboBoxDisplayText(string.Empty);
                }

                return string.Empty;
            }
        }

        public string CancelButtonText => IsEntryReadonly ? LocalizationStrings.Close : LocalizationStrings.Cancel;

        public string CreateProjectCustomLabel => LocalizationStrings.AddEntity.GetEntityPlaceholderText(ProjectCustomLabel);

        public string CreateTaskCustomLabel => LocalizationStrings.AddEntity.GetEntityPlaceholderText(TaskCustomLabel);

        public bool DatePickerEnabled => !IsEntryReadonly && !InputData.DateIsReadonly && ManualEnabled;

        public bool StartEndDurationEnabled => !IsEntryReadonly && ManualEnabled;

        /// <summary>
        /// Hidden for windows opened from the auto tracker and for AT_START openings.
        /// </summary>
        public bool DeleteDiscardButtonVisible => !FromAutoTracker && InputData.OpeningReason != DetailsWindowOpeningReason.AT_START;

        public bool IsEditProjectVisible => CurrentUser.isAdmin || CurrentUser.isProjectManager;

        public bool IsEditTaskVisible => CurrentUser.isAdmin || CurrentUser.isProjectManager;

        public bool IsEditTagVisible => CurrentUser.isAdmin;

        /// <summary>
        /// True only for AT_ADD openings with more than one entry. The date picker then spans 3
        /// columns instead of 5, to leave room for the total.
        /// </summary>
        public bool TotalDurationVisible => InputData.OpeningReason == DetailsWindowOpeningReason.AT_ADD && InputData?.InputEntries?.Count > 1;

        public int DatePickerColumnSpan => TotalDurationVisible ? 3 : 5;

        public string DeleteDiscardButtonText => Entry.IsRunning() ? LocalizationStrings.Discard : LocalizationStrings.Delete;

        /// <summary>
        /// While InputData.DefaultDescription is non-blank, the getter returns it, and values
        /// written through the setter land only in Entry.description. The setter trims the value,
        /// so it must not be null.
        /// </summary>
        public string Description
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(InputData.DefaultDescription))
                    return InputData.DefaultDescription;

                return Entry.description;
            }
            set
            {
                Entry.description = value.Trim();
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(IsDescriptionEmpty));
            }
        }

        public bool DescriptionComboBoxEnabled => !IsEntryReadonly && !InputData.DescriptionIsReadonly;

        public string DescriptionWatermark => TimeTrackerViewModel.DescriptionWatermark;

        public bool EndTimeControlEnabled => !IsEntryReadonly && !InputData.EndTimeIsReadonly && EntryHasEndTime && ManualEnabled;

        public bool EntryHasEndTime => Entry?.timeInterval is { end: not null };

        public bool FromAutoTracker => InputData is not null && InputData.CallerWindow is AutoTrackerView;

        /// <summary>
        /// Project-related workspace rules are checked first; custom field rules are checked only
        /// when none of those apply.
        /// </summary>
        public bool HadRequiredFields
        {
            get
            {
                bool anyProjectRelatedFieldRequired = ActiveWorkspace.IsAnyFieldRequired();
                if (!anyProjectRelatedFieldRequired)
                {
                    bool anyCustomFieldRequired = CustomFieldsHandler.IsAnyCustomFieldRequired(Entry, _customFieldsHandler?.WorkspaceCustomFields);
                    return anyCustomFieldRequired;
                }
                return true;
            }
        }

        public bool IsBreakEntry => Entry.IsBreakEntry();

        /// <summary>
        /// Checks run in this order. No real project gives false. Admins may create tasks unless
        /// the project is archived. Others need the permission flag. When roles are loaded and the
        /// workspace setting is not "EVERYONE", a holder of PROJECT_MANAGER must manage this
        /// project. For example, a manager of other projects only gets false. Users without that
        /// role skip the role check, and the project's IsAllowed decides.
        /// </summary>
        public bool IsCreateTasksEnabled
        {
            get
            {
                if (SelectedProject is null || SelectedProject.IsEmptyElement())
                    return false;

                if (CurrentUser.isAdmin)
                    return !SelectedProject.archived;

                if (!_isCreateTasksEnabled)
                    return false;

                if (_localDataHandler.DataContainer?.Roles is not null)
                {
                    if (ActiveWorkspace?.workspaceSettings?.entityCreationPermissions?.whoCanCreateTasks != "EVERYONE")
                    {
                        if (_localDataHandler.DataContainer.Roles.HasRole("PROJECT_MANAGER", out Role pm))
                        {
                            if (!pm.HasEntityInRoleEntities(SelectedProject.id))
                            {
                                return false;
                            }
                        }
                    }
                }

                return SelectedProject.IsAllowed;
            }
        }

        /// <summary>
        /// These workspace rule properties are all false when workspaceSettings is null.
        /// </summary>
        public bool IsDescriptionEmpty => ActiveWorkspace?.workspaceSettings is { forceDescription: true } && string.IsNullOrWhiteSpace(Description);

        public bool IsDescriptionRequired => ActiveWorkspace?.workspaceSettings is { forceDescription: true };

        public bool IsEntryApproved => Entry.IsApproved();

        public bool IsEntryReadonly => !Entry.IsRunning() && Entry.IsReadonly(CurrentUser);

        public bool IsProjectRequired => ActiveWorkspace?.workspaceSettings is { forceProjects: true };

        public bool IsSelectedProjectNull => ActiveWorkspace?.workspaceSettings is { forceProjects: true } && (SelectedProject is null || SelectedProject.IsEmptyElement());

        public bool IsSelectedTaskNull => ActiveWorkspace?.workspaceSettings is { forceTasks: true } && (SelectedTask is null || SelectedTask.IsEmptyElement());

        public bool IsTagRequired => ActiveWorkspace?.workspaceSettings is { forceTags: true };

        public bool IsTaskRequired => ActiveWorkspace?.workspaceSettings is { forceTasks: true };

        public bool IsTasksComboBoxVisible => (SelectedProject is not null) && !SelectedProject.IsEmptyElement();

        public bool IsTimeOffEntry => Entry.IsTimeOffEntry();

        /// <summary>
        /// A null Entry.tags makes the comparison false, so a null tag list does not block saving.
        /// </summary>
        public bool NoTagsAreSelected => ActiveWorkspace.workspaceSettings is { forceTags: true } && Entry.tags?.Count == 0;

        public double OpacityValue => IsEntryReadonly ? 0.6 : 1;

        public SolidColorBrush ProjectColorForeground => ProjectsHandler.GetProjectColor(SelectedProject);

        public string ProjectWatermark => string.Format(LocalizationStrings.AddEntity, $"{ProjectCustomLabel}").FirstLetterToUpper();

        /// <summary>
        /// The setter works in this order. An unchanged value returns. A missing date picker is
        /// logged and the value dropped. A date on or before the end of the first blackout range
        /// only resets the picker text and is not stored. Otherwise the value is stored, the text
        /// redrawn and each entry shifted. For example, an entry from 22:00 to 01:00 the next day
        /// moved to date D becomes D 22:00 to D+1 01:00, because dayDifference 1 keeps the
        /// overnight span.
        /// </summary>
        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set
            {
                try
                {
                    // When the stored date is null the pattern fails, so processing continues even
                    // if the new value is also null.
                    if (_selectedDate is { } selectedDate && selectedDate == value)
                        return;

                    CustomDatePicker datePicker = GarlelioWindow.DetailsWindow?.DatePicker;
                    if (datePicker is null)
                    {
                        GarlelioLogger.AddWarning("DetailsViewModel - DatePicker is null when changing date");
                        return;
                    }

                    if (datePicker is not null && value.HasValue && datePicker?.BlackoutDates is { Count: > 0 } && value.Value.Date <= datePicker.BlackoutDates[0].End.Date)
                    {
                        SetDisplayText(datePicker, value.Value);
                        return;
                    }

                    SetProperty(ref _selectedDate, value);
                    if (_selectedDate is null) return;

                    if (datePicker is not null)
                    {
                        SetDisplayText(datePicker, _selectedDate.Value);
                    }

                    DateTime newDate = _selectedDate.Value;
                    foreach (TimeEntry timeEntry in InputData.InputEntries)
                    {
                        DateTime entryStartLocalTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.start, EntryTimeZone);
                        // A running entry has no end, so its start is used as the end. The day
                        // difference is then 0 and no end is written back.
                        DateTime entryEndLocalTime = TimeZoneUtil.ConvertFromUtc(timeEntry.timeInterval.end ?? timeEntry.timeInterval.start, EntryTimeZone);

                        int dayDifference = (int)(entryEndLocalTime.Date - entryStartLocalTime.Date).TotalDays;
                        DateTime newEndDate = newDate.AddDays(dayDifference);

                        DateTime startLocalTime = DateTimeUtil.CombineDateAndTimeSpan(newDate, entryStartLocalTime.TimeOfDay);
                        DateTime endLocalTime = DateTimeUtil.CombineDateAndTimeSpan(newEndDate, entryEndLocalTime.TimeOfDay);

                        timeEntry.timeInterval.start = TimeZoneUtil.ConvertToUtc(startLocalTime, EntryTimeZone);
                        if (timeEntry.timeInterval.end.HasValue)
                        {
                            timeEntry.timeInterval.end = TimeZoneUtil.ConvertToUtc(endLocalTime, EntryTimeZone);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GarlelioLogger.AddError(ex);
                }
            }
        }

        /// <summary>
        /// Null is replaced by the placeholder at index 0 of the view when one is there. After a
        /// change, the properties that depend on the project are raised and command states are
        /// requeried when the application is idle.
        /// </summary>
        public Project SelectedProject
        {
            get => _selectedProject;
            set
            {
                if (value is null)
                {
                    if (ProjectsListCollectionView?.GetElementAtSafe(0) is Project noProject && noProject.IsEmptyElement())
                    {
                        value = noProject;
                    }
                }

                if (_selectedProject == value) return;

                _selectedProject = value;
                OnPropertyChanged(nameof(SelectedProject));
                OnPropertyChanged(nameof(ProjectColorForeground));
                OnPropertyChanged(nameof(ProjectsComboBoxDisplayText));
                OnPropertyChanged(nameof(IsTasksComboBoxVisible));
                OnPropertyChanged(nameof(IsSelectedProjectNull));
                OnPropertyChanged(nameof(IsCreateTasksEnabled));
                _ = _dispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
            }
        }

        /// <summary>
        /// Null becomes the placeholder when Tasks starts with one. The selection is written back
        /// to Entry.task, with the placeholder stored as null.
        /// </summary>
        public GarlelioTask SelectedTask
        {
            get => _selectedTask;
            set
            {
                if (value is null && Tasks is { Count: > 0 } && Tasks[0].IsEmptyElement())
                {
                    value = Tasks[0];
                }

                if (_selectedTask == value) return;
                _selectedTask = value;
                OnPropertyChanged(nameof(SelectedTask));
                OnPropertyChanged(nameof(IsSelectedTaskNull));
                if (Entry is not null)
                {
                    Entry.task = (value is null || value.IsEmptyElement()) ? null : value;
                }
                _ = _dispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested, DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
            }
        }

        public string TagWatermark => string.Format(LocalizationStrings.AddEntity, LocalizationStrings.Tag).FirstLetterToUpperRestLower();

        /// <summary>
        /// Assigning the same instance does nothing. A new collection starts RefreshTasksListAsync
        /// without waiting for it.
        /// </summary>
        public ObservableCollection<GarlelioTask> Tasks
        {
            get => _tasks;
            set
            {
                if (_tasks == value) return;

                _tasks = value;
                _ = RefreshTasksListAsync();
            }
        }

        public string TaskWatermark => string.Format(LocalizationStrings.AddEntity, TaskCustomLabel).FirstLetterToUpper();

        public XmlLanguage DatePickerLanguage => XmlLanguage.GetLanguage(AppCulture.CurrentCulture.Name);

        public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

        public TimeZoneInfo EntryTimeZone { get; set; }

        /// <summary>
        /// Only clicks on the element named checkMarkTextBlock toggle the tag. The function returns
        /// true after toggling and false otherwise.
        /// </summary>
        public Func<object, DependencyObject, Task<bool>> OnTagsUIItemClicked
        {
            get
            {
                return (object clickedItem, DependencyObject clickedItemUIElement) =>
                {
                    if (clickedItem is not GarlelioTag tag || clickedItemUIElement.GetName() != "checkMarkTextBlock")
                        return Task.FromResult(false);

                    TagSelectionChanged(new ComboBoxSelectionChangedArgs(null, tag));
                    return Task.FromResult(true);
                };
            }
        }

        public Func<string, Task<IEnumerable<object>>> ProjectsSearch => ProjectsSearchAsync;

        /// <summary>
        /// Filters for the project list: the normal view hides projects that are not allowed, and
        /// search hides the placeholder and items in the favorites section.
        /// </summary>
        public Func<object, bool> ShowProjectItem => d => d is Project project && project.IsAllowed;

        public Func<object, bool> ShowProjectItemDuringSearch => d => d is Project project && !project.IsEmptyElement() && !project.IsInFavoritesSection;

        public Func<object, bool> ShowTaskItem => d => d is GarlelioTask task && task.IsTaskActiveAndAssignedToUser(CurrentUser);

        public Func<string, Task<IEnumerable<object>>> TagsSearch => TagsSearchAsync;

        public Func<string, Task<IEnumerable<object>>> TasksSearch => TasksSearchAsync;

        /// <summary>
        /// Caches for the lazily created edit commands above.
        /// </summary>
        ICommand _editProjectCommand;

        ICommand _editTaskCommand;

        ICommand _editTagCommand;
        #endregion
    }
}
