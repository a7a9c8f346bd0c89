/*
 * Creates a task in the project selected in the details view from a modal. CanProceedOkButtonClick
 * runs first and builds _task, then rejects the name if it matches a task in the project's local
 * list or, when online, one found on the server. GetOkModalResult then returns _task at once,
 * while a background task either saves it to the server or marks it for insert when offline, and
 * then adds it to the project and the visible task list. The estimate is kept as the time-of-day
 * part of a DateTime and sent as an XML duration, for example 01:30 becomes "PT1H30M".
 */
using System.Xml;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Handlers.Interfaces;
using RenraNix.DispatcherWrapper;
using RenraNix.Localization;
using Garlelio.Shared.Helpers;
using System.Windows;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Logger;
using System.Threading.Tasks;

namespace RenraNix.ViewModels;

public partial class CreateTaskViewModel : CreateEntityModalViewModelBase<GarlelioTask>
{
    private readonly ITasksHandler _tasksHandler;
    /// <summary>
    /// Set by CanProceedOkButtonClick and consumed by GetOkModalResult, so the two must run in that
    /// order.
    /// </summary>
    private GarlelioTask _task;
    [ObservableProperty]
    private DateTime _estimateDate;

    public CreateTaskViewModel(IDetailsViewModel detailsViewModel, ITasksHandler tasksHandler, IUserHandler userHandler,
        IHttpErrorHandler httpErrorHandler, IDispatcherWrapper dispatcherWrapper) 
        : base(userHandler, detailsViewModel, httpErrorHandler, dispatcherWrapper)
    {
        _tasksHandler = tasksHandler;
        // new DateTime() has time 00:00, so the estimate starts at zero; assigning the field skips
        // change notification.
        _estimateDate = new DateTime();
    }

    protected override string EntityName => TaskCustomLabel;
    /// <summary>
    /// Example: a 1 h 30 min estimate displays as "01:30".
    /// </summary>
    public Func<DateTime, string> FormatEstimateDate => date => date.ToString("HH:mm");

    [RelayCommand]
    private void DecreaseEstimate()
    {
        // Stops at 00:00 so the decrement never wraps into the previous day, for example 00:01
        // goes to 00:00 and then stays there.
        if (EstimateDate.TimeOfDay <= TimeSpan.Zero)
        {
            return;
        }

        EstimateDate = EstimateDate.AddMinutes(-1);
    }

    /// <summary>
    /// Returns false on a duplicate or on any exception, which is logged. _task is replaced even
    /// when this returns false.
    /// </summary>
    protected override async Task<bool> CanProceedOkButtonClick()
    {
        try
        {
            _task = new GarlelioTask
            {
                id = IdUtil.GenerateIdForNewOfflineEntry(),
                name = TrimmedName,
                projectId = DetailsViewModel.GetSelectedProject()!.id,
                status = "ACTIVE",
                billable = DetailsViewModel.GetSelectedProject().billable,
                estimate = IsFree2026Plan ? null : XmlConvert.ToString(EstimateDate.TimeOfDay)
            };

            // string.Equals is ordinal and case-sensitive, so "Design" and "design" are not
            // treated as duplicates. A task with a null name throws here, which ends in the catch
            // and returns false.
            var alreadyExists = DetailsViewModel.GetSelectedProject().tasks?.FirstOrDefault(x => x.name.Equals(TrimmedName));
            if (alreadyExists != null)
            {
                EntityAlreadyExists = true;
                return false;
            }
            
            // A server-side match also adds that existing task to the lists before returning.
            if (await CheckIfTaskAlreadyExistsOnServerAsync())
            {
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            GarlelioLogger.AddError(e, $"Task exists check failed for name {TrimmedName}");
            return false;
        }
    }

    /// <summary>
    /// The result is returned before the save finishes, so callers get _task while its id may still
    /// be the generated offline one.
    /// </summary>
    protected override Task<DialogResult<GarlelioTask>> GetOkModalResult()
    {
        try
        {
            var addOrUpdateTaskTask = Task.CompletedTask;

            // Offline, the task is flagged for insert and the entry for update so a later sync can
            // send both.
            if (_isOffline)
            {
                _task.SetSaveOperation(SaveOperation.INSERT);
                DetailsViewModel.Entry.SetSaveOperation(SaveOperation.UPDATE);
            }
            else
            {
                // The server-assigned id replaces the offline id only when this call completes.
                addOrUpdateTaskTask = Task.Run(async () => _task.id = await _tasksHandler.AddOrUpdateTaskAsync(_task, HttpErrorHandler));
            }
            
            // Not awaited, so failures here only reach the log. HttpWrapperException is not logged
            // here.
            Task.Run(async () =>
            {
                try
                {
                    await addOrUpdateTaskTask;
                    // Runs after the save so the project holds the task with its final id.
                    DetailsViewModel.GetSelectedProject()?.AddTask(_task);

                    // The visible Tasks collection is changed through the dispatcher on
                    // Application.Current.
                    await DispatcherWrapper.InvokeAsync(Application.Current, () => DetailsViewModel.Tasks?.Add(_task));
                    await DetailsViewModel.SetSelectedTaskAsync(_task, callTaskSelectionChanged: true);
                    await DetailsViewModel.RefreshTasksListAsync();
                }
                catch (Exception e)
                {
                    if (e is not HttpWrapperException)
                    {
                        GarlelioLogger.AddError(e);
                    }
                }
            });

            return Task.FromResult(new DialogResult<GarlelioTask>(_task, false));
        }
        catch (Exception e)
        {
            GarlelioLogger.AddError(e);
            return Task.FromResult(new DialogResult<GarlelioTask>(null, false));
        }
    }

    /// <summary>
    /// Needs both a selected project and a non-blank name.
    /// </summary>
    protected override bool IsOkButtonEnabled() =>
        DetailsViewModel.GetSelectedProject() != null && !string.IsNullOrWhiteSpace(TrimmedName);

    private async Task<bool> CheckIfTaskAlreadyExistsOnServerAsync()
    {
        // When offline the server is not queried, so only the local duplicate check applies.
        if (_isOffline)
        {
            return false;
        }

        var encodedName = TrimmedName.UrlEncode();
        var existingTask = await UserHandler.GetTaskByName(DetailsViewModel.GetSelectedProject()?.id, ActiveWorkspace?.id, 
            encodedName, CreateDefaultApiConfigData(HttpErrorHandler));

        if (existingTask == null)
        {
            return false;
        }

        await AddTaskToListAsync(existingTask);
        EntityAlreadyExists = true;

        return true;
    }

    private async Task AddTaskToListAsync(GarlelioTask? task)
    {
        // Existing tasks that are inactive or not assigned to the current user are still reported
        // as duplicates but are not shown.
        if (task == null || !task.IsTaskActiveAndAssignedToUser(CurrentUser))
        {
            return;
        }

        // Needs to be here because we don't automatically add existing task
        DetailsViewModel.Tasks?.Add(task);

        // The task count is not incremented because the task already exists on the server.
        DetailsViewModel.GetSelectedProject()?.AddTask(task, incrementTaskCount: false);
        await DetailsViewModel.RefreshTasksListAsync();
    }
}
