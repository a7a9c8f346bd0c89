/*
 * Keeps the task lists of projects in step with the server and works offline as well. Loading,
 * paging, search and sorting fill and order each project's task collection. Edits made offline
 * stay marked as unsaved or flagged for a favorite update, and SyncTasksForProjectAsync later
 * uploads them and relinks time entries. Favorite changes are queued by UpdateFavoriteTask and
 * sent by SaveFavoriteTasksAsync. TimeTrackerViewModel must be set before most methods run,
 * because they read IsOffline from it without a null check.
 */
using Garlelio.Shared;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.HttpErrorHandlers;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RenraNix.Handlers;

public class TasksHandler
	: RenraNixHandlerBase, ITasksHandler, ITimeTrackerViewModelAware
{
	private IUserHandler _userHandler;

	private IHttpErrorHandler _httpErrorHandler;

	private IDispatcherWrapper _dispatcherWrapper;

	/// <summary>
	/// Ids of tasks whose favorite flag changed, with no duplicates. UpdateFavoriteTask fills it,
	/// SaveFavoriteTasksAsync sends and clears it, and SyncTasksForProjectAsync clears it before
	/// syncing.
	/// </summary>
	private readonly List<string> _favoriteTasksIdsToUpdate = new();

	/// <summary>
	/// Paging state for LoadMoreTasksAsync. It is reset whenever a different project instance is
	/// passed in, compared by reference.
	/// </summary>
	private int _currentTasksPage;

	private bool _noMoreTasksToLoad;

	private Project _currentProjectForLoadMoreTasks;

	public TasksHandler(IUserHandler userHandler, IHttpErrorHandler httpErrorHandler, IDispatcherWrapper dispatcherWrapper) : base(userHandler)
	{
		_userHandler = userHandler;
		_httpErrorHandler = httpErrorHandler;
		_dispatcherWrapper = dispatcherWrapper;
	}

	public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

	public Task<string> AddOrUpdateTaskAsync(
		GarlelioTask task,
		IHttpErrorHandler errorHandler = null)
	{
		// When there is no workspace or the app is offline, an empty id comes back.
		// SyncTasksForProjectAsync reads an empty id as "not saved" and keeps the task pending.
		if (string.IsNullOrEmpty(ViewModelBase.ActiveWorkspace?.id) || TimeTrackerViewModel.IsOffline)
		{
			return Task.FromResult(string.Empty);
		}

		return PerformHandlerActionWithResultAsync(async () =>
		{
			// New tasks are posted and existing ones are put. Either way the result is the id the
			// server returns.
			return task.IsNew()
				? (await _userHandler.PostTask(task, ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CreateDefaultApiConfigData(errorHandler))).id
				: (await _userHandler.PutTask(task, ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CreateDefaultApiConfigData(errorHandler))).id;
		}, string.Empty);
	}

	public async Task<IEnumerable<object>> GetSearchResultAsync(
		string inputText,
		IList<GarlelioTask> currentTasksList,
		Project currentProject,
		Func<Task> refreshTasksCollectionView)
	{
		if (string.IsNullOrEmpty(inputText))
		{
			return null;
		}

		return await PerformHandlerActionWithResultAsync<IEnumerable<object>>(async () =>
		{
			// Offline, or when the server search gives null, the search falls back to a
			// case-insensitive substring match over the project's cached tasks.
			if (!TimeTrackerViewModel.IsOffline)
			{
				if (string.IsNullOrWhiteSpace(currentProject?.id))
				{
					return null;
				}

				if (await _userHandler.GetTasksSearch(
					currentProject?.id,
					ViewModelBase.ActiveWorkspace?.id,
					StringUtil.UrlEncode(inputText),
					ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler)) is { } tasks)
				{
					bool tasksAdded = false;
					foreach (var task in tasks)
					{
						// Name matching here is an exact, case-sensitive Equals, so "Design" and
						// "design" both stay in the list.
						if (currentTasksList.Any(x => x.name.Equals(task.name)))
						{
							continue;
						}

						// The shared list is changed through the dispatcher, on the application's
						// dispatcher thread, because it may be bound to the UI.
						await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
						{
							currentTasksList.Add(task);
						});
						tasksAdded = true;
					}
					if (tasksAdded && refreshTasksCollectionView is not null)
					{
						await refreshTasksCollectionView?.Invoke();
					}
					// All server matches are returned, including the ones skipped above because
					// they were already listed.
					return tasks;
				}
				return currentProject?.tasks?.Where(t => t.name.Contains(
					inputText,
					StringComparison.OrdinalIgnoreCase));
			}
			else
			{
				return currentProject?.tasks?.Where(t => t.name.Contains(
					inputText,
					StringComparison.OrdinalIgnoreCase));
			}
		}, null);
	}

	public async Task<IEnumerable<GarlelioTask>> RefreshTasksListAsync(
		IList<GarlelioTask> tasks,
		User currentUser)
	{
		try
		{
			if (tasks == null)
			{
				return null;
			}

			// The "no task" placeholder is added unless the workspace forces a task choice.
			if (ViewModelBase.ActiveWorkspace?.workspaceSettings?.forceTasks != true)
			{
				await _dispatcherWrapper.InvokeAsync(Application.Current, () =>
				{
					AddEmptyTaskIfDontExist(tasks);
				});
			}

			// The placeholder always sorts first. For example, with favorites enabled, [A, B(fav)]
			// becomes [empty, B, A]; with favorites disabled it becomes [empty, A, B].
			return (ViewModelBase.ActiveWorkspace?.workspaceSettings?.projectFavorites ?? false
				? tasks.OrderByDescending(x => x.IsEmptyElement())
					   .ThenByDescending(x => x.favorite)
					   .ThenBy(x => x.name)
				: tasks.OrderByDescending(x => x.IsEmptyElement())
					   .ThenBy(x => x.name));
		}
		catch (Exception ex)
		{
			GarlelioLogger.AddError(ex, "RefreshTasksList failed");
			return tasks;
		}
	}

	public Task<bool> SaveFavoriteTasksAsync(
		IList<GarlelioTask> tasks,
		Func<Task> refreshTasksCollectionView = null)
	{
		if (ViewModelBase.ActiveWorkspace == null
			|| ViewModelBase.ActiveWorkspace.workspaceSettings == null
			|| !ViewModelBase.ActiveWorkspace.workspaceSettings.projectFavorites)
		{
			return Task.FromResult(false);
		}

		return PerformHandlerActionWithResultAsync(async () =>
		{
			// Offline, nothing is sent from the queue here, yet the queue is still cleared.
			// Offline favorites instead reach the server through NeedsFavoriteUpdate during
			// SyncTasksForProjectAsync.
			if (!TimeTrackerViewModel.IsOffline)
			{
				foreach (var id in _favoriteTasksIdsToUpdate)
				{
					if (tasks?.FirstOrDefault(p => p.id == id) is { } task)
					{
						await _userHandler.UpdateFavoriteTask(
							task,
							ViewModelBase.ActiveWorkspace?.id,
							ViewModelBase.CurrentUser.id,
							ViewModelBase.CreateDefaultApiConfigData());
					}
				}
			}

			if (_favoriteTasksIdsToUpdate.Count > 0 && refreshTasksCollectionView is not null)
			{
				await refreshTasksCollectionView?.Invoke();
			}

			_favoriteTasksIdsToUpdate.Clear();
			return true;
		}, false);
	}

	public async Task SyncTasksForProjectAsync(Project project, IList<TimeEntry> timeEntries)
	{
		if (TimeTrackerViewModel.IsOffline
		   || project is null
		   || project.tasks is not { Count: > 0 })
		{
			return;
		}

		_favoriteTasksIdsToUpdate?.Clear();

		int index = 0;
		// An index loop is used because the loop may replace list elements, and replacing an
		// element of a List<T> while a foreach runs over it would throw.
		while (index < project.tasks.Count)
		{
			// Each task has its own try block, so one failing task does not stop the rest from
			// syncing.
			try
			{
				if (project.tasks[index].IsUnsaved())
				{
					// The local id is kept before it is overwritten, so that time entries still
					// pointing at it can be relinked below.
					var tempId = project.tasks[index].id;
					string newId = null;
					var saveOperation = project.tasks[index].SaveOperation;
					if (saveOperation == SaveOperation.INSERT || saveOperation == SaveOperation.UPDATE)
					{
						// The task name is URL-encoded before it is used in the name lookup.
						var tName = StringUtil.UrlEncode(project.tasks[index].name);
						var existingTask = await _userHandler.GetTaskByName(
							project?.id,
							ViewModelBase.ActiveWorkspace?.id,
							tName,
							ViewModelBase.CreateDefaultApiConfigData());
						// Another task with the same name already on the server replaces the local
						// copy, so an offline create does not produce a duplicate. When the match is
						// this task (an offline edit that kept its name), the edit is uploaded instead.
						if (existingTask is not null && existingTask.id != project.tasks[index].id)
						{
							project.tasks[index] = existingTask;
							newId = existingTask.id;
						}
						else
						{
							newId = await AddOrUpdateTaskAsync(project.tasks[index]);
						}
					}
					// Without an id from the server (another save operation, or a failed save)
					// the task keeps its id and operation and is tried again on the next sync.
					if (!string.IsNullOrEmpty(newId))
					{
						project.tasks[index].SaveOperation = SaveOperation.NONE;
						project.tasks[index].id = newId;
						// The pending favorite change is sent only after the task holds its server
						// id.
						await TrySyncFavoriteTaskAsync(project.tasks[index]);

						var isActiveAndAssignedToUser = project.tasks[index].IsTaskActiveAndAssignedToUser(ViewModelBase.CurrentUser);
						foreach (var te in timeEntries.Where(te => te.task is not null && te.task.id == tempId))
						{
							// Entries whose task is inactive or not assigned to the current user
							// lose the task. Saved entries are marked UPDATE so the change is
							// uploaded, while entries that are already unsaved keep their current
							// operation.
							te.task = !isActiveAndAssignedToUser ? null : project.tasks[index];
							if (!te.IsUnsaved())
							{
								te.SaveOperation = SaveOperation.UPDATE;
							}
						}
					}
					newId = null;
				}
			}
			catch (Exception ex)
			{
				GarlelioLogger.AddError(ex);
			}

			index++;
		}
	}

	public Task<bool> TrySyncFavoriteTaskAsync(GarlelioTask task)
	{
		// If the favorites setting is off, or no change is pending, the method returns false
		// without a request.
		if (task == null
			|| !task.NeedsFavoriteUpdate
			|| !ViewModelBase.ActiveWorkspace.workspaceSettings.projectFavorites)
		{
			return Task.FromResult(false);
		}

		return PerformHandlerActionWithResultAsync(async () =>
		{
			await _userHandler.UpdateFavoriteTask(
				task,
				ViewModelBase.ActiveWorkspace?.id,
				ViewModelBase.CurrentUser.id,
				ViewModelBase.CreateDefaultApiConfigData());
			// The flag is cleared only once the update call has returned, so a failed call leaves
			// it set for the next sync.
			task.NeedsFavoriteUpdate = false;
			return true;
		}, false);
	}

	public void UpdateFavoriteTask(
		string taskId,
		string projectId,
		bool isFavorite,
		IProjectsHandler projectsHandler)
	{
		var project = projectsHandler?.Projects?.FirstOrDefault(p => p.id == projectId);
		var task = project?.tasks?.FirstOrDefault(t => t.id == taskId);

		try
		{
			if (project is null || task is null)
			{
				return;
			}

			task.favorite = isFavorite;
			// Repeated toggles of the same task queue its id only once. The favorite value sent
			// later is whatever the task holds at that time.
			if (!_favoriteTasksIdsToUpdate.Contains(task.id))
			{
				_favoriteTasksIdsToUpdate.Add(task.id);
			}
			// Favoriting a task also favorites its project if the project is not yet a favorite.
			// Unfavoriting a task leaves the project as it is.
			if (isFavorite && project is not null && !project.favorite)
			{
				projectsHandler.UpdateFavoriteProject(projectId, isFavorite);
			}
			if (TimeTrackerViewModel.IsOffline)
			{
				task.NeedsFavoriteUpdate = true;
				task.favorite = isFavorite;
				// A task that is already unsaved keeps its pending operation, such as INSERT,
				// rather than being downgraded to UPDATE.
				if (!task.IsUnsaved())
				{
					task.SaveOperation = SaveOperation.UPDATE;
				}
			}
		}
		catch (Exception ex)
		{
			GarlelioLogger.AddError(ex, $"Update favorite task failed for task name {task?.name} and project name {project?.name}");
		}
	}

	public Task LoadTasksForProjectAsync(Project project, bool forceFetchTasksFromWeb = false)
	{
		if (project is null || project.IsEmptyElement())
		{
			return Task.CompletedTask;
		}

		// The collection is created even for projects that are not allowed, so callers can always
		// enumerate it.
		project.tasks ??= new();

		if (!project.IsAllowed)
		{
			return Task.CompletedTask;
		}

		return PerformHandlerActionWithoutResultAsync(async () =>
		{
			if (TimeTrackerViewModel.IsOffline)
			{
				return;
			}

			// Tasks are fetched only when forced or when nothing is cached. The list is cleared
			// first, so a forced reload replaces its contents rather than appending to them.
			if (forceFetchTasksFromWeb || project.tasks?.Count == 0)
			{
				var tasks = await UserHandler.GetTasks(
					project?.id,
					ViewModelBase.ActiveWorkspace?.id,
					ViewModelBase.CreateDefaultApiConfigData(new LoadTasksHttpErrorHandler(_httpErrorHandler, project)));

				project.tasks?.Clear();

				if (tasks is not null && tasks.Count > 0)
				{
					project.tasks?.AddRange(tasks);
				}
			}
		});
	}

	public void LoadTasksFromEntries(Project project, IList<TimeEntry> timeEntriesList)
	{
		if (timeEntriesList is not { Count: > 0 } || project is null)
		{
			return;
		}

		var entryTasksList = timeEntriesList.Where(x => x.projectId == project.id && x.task is not null);
		if (entryTasksList is null)
		{
			return;
		}

		project.tasks ??= new();
		foreach (var timeEntry in entryTasksList)
		{
			// Only tasks not already present by id are added, and the project's task count is left
			// unchanged.
			if (!project.tasks.Any(x => x.id == timeEntry.task.id))
			{
				project.AddTask(timeEntry.task, incrementTaskCount: false);
			}
		}
	}

	public Task<List<GarlelioTask>> LoadMoreTasksAsync(Project project)
	{
		return PerformHandlerActionWithResultAsync(async () =>
		{
			if (TimeTrackerViewModel.IsOffline || project is null || project.IsEmptyElement())
			{
				return new List<GarlelioTask>();
			}

			// Switching projects restarts paging at 1. Because the page is incremented before the
			// request, the first call for a project asks for page 2, the next for page 3, and so
			// on.
			if (_currentProjectForLoadMoreTasks != project)
			{
				_currentProjectForLoadMoreTasks = project;
				_noMoreTasksToLoad = false;
				_currentTasksPage = 1;
			}
			else
			{
				if (_noMoreTasksToLoad)
				{
					return new List<GarlelioTask>();
				}
			}

			var tasks = await _userHandler.GetTasks(
				project?.id,
				ViewModelBase.ActiveWorkspace?.id,
				++_currentTasksPage,
				ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));

			// An empty page ends paging for this project until another project is loaded.
			if (tasks is null || tasks.Count <= 0)
			{
				_noMoreTasksToLoad = true;
				return new List<GarlelioTask>();
			}

			List<GarlelioTask> loadedTasks = new();
			project.tasks ??= new();
			foreach (var task in tasks)
			{
				// Only active tasks assigned to the current user and not already present are
				// added. The returned list holds just these new tasks.
				if (task.IsTaskActiveAndAssignedToUser(ViewModelBase.CurrentUser)
					&& !project.tasks.Any(x => x.id == task.id))
				{
					project.tasks.Add(task);
					loadedTasks.Add(task);
				}
			}
			return loadedTasks;
		}, null);
	}

	private void AddEmptyTaskIfDontExist(IList<GarlelioTask> tasks)
	{
		// No placeholder is added to an empty list, and at most one is ever added.
		if (tasks is not { Count: > 0 } || tasks.Any(task => task.IsEmptyElement()))
		{
			return;
		}

		var emptyTask = new GarlelioTask
		{
			id = "",
			name = TimeTrackerViewModel.NoTaskLabel,
		};
		tasks?.Add(emptyTask);
	}

	public static GarlelioTask GetDefaultTask(IEnumerable<GarlelioTask> tasks, ISettingsHandler settingsHandler, User user)
	{
		if (string.IsNullOrWhiteSpace(settingsHandler?.LocalWorkspaceSettings?.DefaultTask))
		{
			return null;
		}

		var task = tasks?.FirstOrDefault(x => x.id == settingsHandler.LocalWorkspaceSettings.DefaultTask);
		if (task is not null && task.IsTaskActiveAndAssignedToUser(user))
		{
			return task;
		}

		// A stored default that is missing or no longer usable is cleared and saved, so later
		// calls return null at the first check.
		settingsHandler.LocalWorkspaceSettings.DefaultTask = string.Empty;
		settingsHandler.UpdateLocalWorkspaceSettings();
		return null;
	}
}
