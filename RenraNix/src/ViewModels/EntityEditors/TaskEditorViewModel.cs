/*
 * Backs the dialog that creates a task in the project selected in the details view, or renames an
 * existing task. On create it can also take an estimate that can be stepped down a minute at a
 * time. CanProceedOkButtonClick builds the candidate task into _task, then checks for duplicates,
 * first in the selected project's task list and then, when online, on the server.
 * GetCreateNewOkModalResult saves that same _task, so it depends on the check having built it. The
 * result methods return at once. The save, the project and list updates and the task reselection
 * then run on a background task. Offline, a new task is flagged for insertion instead of being
 * sent.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;
using RenraNix.Localization;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace RenraNix.ViewModels.EntityEditors
{
    public partial class TaskEditorViewModel: EntityEditorViewModelBase<GarlelioTask>
    {
        /// <summary>
        /// Used to send created and renamed tasks to the server.
        /// </summary>
        private readonly ITasksHandler _tasksHandler;
        /// <summary>
        /// Notified after a rename so it can apply the updated task.
        /// </summary>
        private readonly IProjectsHandler _projectsHandler;
        /// <summary>
        /// Assigned only in CanProceedOkButtonClick. The create path saves it, and both result
        /// methods return it.
        /// </summary>
        private GarlelioTask _task;

        protected override string EntityName => TaskCustomLabel;

        /// <summary>
        /// The source generator turns this into the EstimateDate property. Only the time of day is
        /// used, and the 1/1/1 midnight start means a zero estimate.
        /// </summary>
        [ObservableProperty]
        private DateTime _estimateDate = new DateTime(1, 1, 1, 0, 0, 0);
        /// <summary>
        /// Shows the estimate as hours and minutes. For example, a 90-minute estimate is shown as
        /// "01:30".
        /// </summary>
        public Func<DateTime, string> FormatEstimateDate { get; } = date => date.ToString("HH:mm");
        [ObservableProperty]
        private bool _estimateVisible = false;

        public TaskEditorViewModel(IDetailsViewModel detailsViewModel,
                                   ITasksHandler tasksHandler,
                                   IProjectsHandler projectsHandler,
                                   IUserHandler userHandler,
                                   ITimeEntryHandler timeEntryHandler,
                                   IHttpErrorHandler httpErrorHandler,
                                   IDispatcherWrapper dispatcherWrapper,
                                   GarlelioTask editedTask = null) : base(userHandler, detailsViewModel, timeEntryHandler, httpErrorHandler, dispatcherWrapper, editedTask)
        {
            this._tasksHandler = tasksHandler;
            _projectsHandler = projectsHandler;
            // The estimate is shown only when creating, and never on the free plan.
            EstimateVisible = !IsFree2026Plan && !IsEdit;

            if (IsEdit)
            {
                Name = EditEntity.name;
            }
        }

        /// <summary>
        /// Exposed as DecreaseEstimateCommand.
        /// </summary>
        [RelayCommand]
        private void DecreaseEstimate()
        {
            // Stops at zero. At 00:01 a press gives 00:00, and at 00:00 nothing changes.
            if (EstimateDate.TimeOfDay <= TimeSpan.Zero)
                return;

            EstimateDate = EstimateDate.AddMinutes(-1);
        }

        protected override async Task<bool> CanProceedOkButtonClick()
        {
            try
            {
                // If no project is selected, GetSelectedProject().id throws, and the catch returns
                // false. XmlConvert writes the estimate as an ISO 8601 duration, so 1 h 30 min
                // becomes "PT1H30M". On the free plan the estimate is sent as null.
                _task = new GarlelioTask
                {
                    id = IdUtil.GenerateIdForNewOfflineEntry(),
                    name = TrimmedName,
                    projectId = DetailsViewModel.GetSelectedProject().id,
                    status = "ACTIVE",
                    billable = DetailsViewModel.GetSelectedProject().billable,
                    estimate = IsFree2026Plan ? null : XmlConvert.ToString(EstimateDate.TimeOfDay)
                };

                // Exact, case-sensitive match within the selected project only. A null task list
                // counts as no match and falls through to the server check.
                if (DetailsViewModel.GetSelectedProject().tasks?.FirstOrDefault(x => x.name.Equals(TrimmedName)) is null)
                {
                    if (await CheckIfTaskAlreadyExistsOnServerAsync())
                        return false;
                }
                else
                {
                    EntityAlreadyExists = true;
                    return false;
                }
                // Reached only when neither the local nor the server check found the name.
                return true;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex, $"Task exists check failed for name {TrimmedName}");
                return false;
            }
        }
        protected override bool IsOkButtonEnabled()
        {
            // Unlike the tag editor, OK also needs a selected project, because the new task is
            // attached to it.
            return HasChangesToSave && (DetailsViewModel.GetSelectedProject() != null) && !string.IsNullOrWhiteSpace(TrimmedName);
        }
        protected override bool AnyChangesMade()
        {
            return StringUtil.AreEqual(EditEntity?.name, TrimmedName) is false;
        }

        private async Task<bool> CheckIfTaskAlreadyExistsOnServerAsync()
        {
            if (_isOffline)
            {
                return false;
            }

            var escapedString = StringUtil.UrlEncode(TrimmedName);
            // The project id and workspace id are passed with null-conditional access, so either
            // may be null in the request.
            var task = await UserHandler.GetTaskByName(DetailsViewModel.GetSelectedProject()?.id, ActiveWorkspace?.id, escapedString, ViewModelBase.CreateDefaultApiConfigData(HttpErrorHandler));
            if (task is null)
                return false;

            // A server match blocks creation whether or not it passes the active-and-assigned
            // filter that decides whether it is added locally.
            await AddTaskToListAsync(task);

            EntityAlreadyExists = true;
            return true;
        }
        private async Task AddTaskToListAsync(GarlelioTask task)
        {
            if (task != null && task.IsTaskActiveAndAssignedToUser(CurrentUser))
            {
                var project = DetailsViewModel.GetSelectedProject();
                // The comparison with false is true only when both the project and its task list
                // exist and no task has this name. A null project or task list skips the whole
                // block.
                if (project?.tasks?.Any(x => x.name == task.name) == false)
                {
                    DetailsViewModel.Tasks?.AddIfNotExists(task, (t1, t2) => t1?.name == t2.name);
                    if (project != null)
                    {
                        project.AddTask(task, false);
                    }
                    await DetailsViewModel.RefreshTasksListAsync();
                }
            }
        }
        protected override Task<DialogResult<GarlelioTask>> GetEditOkModalResult()
        {
            try
            {
                // The rename is applied to the edited task in place before saving.
                EditEntity.name = TrimmedName;
                var addOrUpdateTaskTask = Task.CompletedTask;
                if (!_isOffline)
                {
                    addOrUpdateTaskTask = Task.Run(async () => await _tasksHandler.AddOrUpdateTaskAsync(EditEntity, HttpErrorHandler));
                }
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await addOrUpdateTaskTask;
                        TimeEntryHandler.TaskUpdated(EditEntity);
                        _projectsHandler.TaskUpdated(EditEntity);
                        // Captured before the refresh and reapplied afterwards, unless
                        // IsEmptyElement reports true.
                        var selectedTask = DetailsViewModel.GetSelectedTask();
                        await DetailsViewModel.RefreshTasksListAsync();
                        if (selectedTask != null && selectedTask.IsEmptyElement() is false)
                        {
                            await DetailsViewModel.SetSelectedTaskAsync(selectedTask, false);
                        }
                        ShowEntityUpdatedSnackbarMessage();
                        GarlelioLogger.AddInfo($"Task successfully updated! New task name {TrimmedName}");
                    }
                    catch (Exception ex)
                    {
                        // HttpWrapperException is not logged here, but other exceptions are.
                        // Either way the task editor window is closed.
                        if (ex is Garlelio.Shared.Exceptions.HttpWrapperException is false)
                        {
                            GarlelioLogger.AddError(ex);
                        }

                        await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.TASK_EDITOR);
                    }
                });
                return Task.FromResult(new DialogResult<GarlelioTask>(_task, false));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return Task.FromResult(new DialogResult<GarlelioTask>(null, false));
            }
        }
        protected override Task<DialogResult<GarlelioTask>> GetCreateNewOkModalResult()
        {
            try
            {
                var addOrUpdateTaskTask = Task.CompletedTask;
                // Offline the task is flagged with an INSERT save operation, and the save task
                // stays already completed.
                if (_isOffline)
                {
                    _task.SetSaveOperation(SaveOperation.INSERT);
                }
                else
                {
                    addOrUpdateTaskTask = Task.Run(async () =>
                    {
                        // The server's id replaces the generated one before the task is added to
                        // any list.
                        return _task.id = await _tasksHandler.AddOrUpdateTaskAsync(_task, HttpErrorHandler);
                    });
                }

                _ = Task.Run(async () =>
                {
                    try
                    {
                        await addOrUpdateTaskTask;
                        var selectedProject = DetailsViewModel.GetSelectedProject();
                        // The task goes into the project first. It is then added to the details
                        // task collection on the UI thread, selected, and finally the list is
                        // refreshed.
                        selectedProject?.AddTask(_task, true);

                        DispatcherWrapper.Invoke(System.Windows.Application.Current, () => DetailsViewModel.Tasks?.Add(_task));

                        await DetailsViewModel.SetSelectedTaskAsync(_task, true);
                        await DetailsViewModel.RefreshTasksListAsync();
                        GarlelioLogger.AddInfo($"Task with name {TrimmedName} successfully added!");
                    }
                    catch (Exception ex)
                    {
                        if (ex is Garlelio.Shared.Exceptions.HttpWrapperException is false)
                        {
                            GarlelioLogger.AddError(ex);
                        }

                        await GarlelioWindow.CloseRenraNixSafeAsync(GarlelioWindowEnum.TASK_EDITOR);
                    }
                });
                // Returned before the background save and updates finish.
                return Task.FromResult(new DialogResult<GarlelioTask>(_task, false));
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                // A failure before the background task starts yields a result with no entity.
                return Task.FromResult(new DialogResult<GarlelioTask>(null, false));
            }
        }
    }
}
