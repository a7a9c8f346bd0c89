/*
 * Backs the project create/edit dialog. The constructor seeds the form from the workspace defaults
 * or from the edited project. When OK is pressed, CanProceedOkButtonClick checks for duplicate
 * names locally and then on the server; for a new project it also builds the _project that
 * GetCreateNewOkModalResult later saves. Both OK result methods return at once and finish saving
 * on a background task, which updates the handlers and reselects the project. Client lookup,
 * client creation and editing, and the color picker popup all feed the observable properties that
 * AnyChangesMade compares against the edited entity.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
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
using RenraNix.View.EntityEditors;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using Client = Garlelio.Shared.Model.Client;
using Project = Garlelio.Shared.Model.Project;
using Garlelio.Shared.Exceptions;
using RenraNix.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RenraNix.Commands;

namespace RenraNix.ViewModels.EntityEditors
{
    public partial class ProjectEditorViewModel : EntityEditorViewModelBase<Project>, ICreateProjectViewModel
    {
        private readonly IClientsHandler _clientsHandler;
        private readonly IDataAnalyticsHandler _dataAnalyticsHandler;
        private readonly IProjectsHandler _projectsHandler;
        private readonly ILocalDataHandler _localDataHandler;
        private ICommand _chooseColorCommand;
        private ICommand _colorSelectedCommand;
        private ICommand _editClientCommand;
        /// <summary>
        /// New project built by CanProceedOkButtonClick; GetCreateNewOkModalResult reads it, so the
        /// duplicate check must run before the create result is requested.
        /// </summary>
        private Project _project;
        private readonly Random _random = new Random();
        [ObservableProperty] private ObservableCollection<Client> _clients;
        [ObservableProperty] private bool _isPublicProject;
        [ObservableProperty] private bool _isBillableByDefault;
        [ObservableProperty] private string _projectColor;
        [ObservableProperty] private Client _selectedClient;

        public ProjectEditorViewModel(
            IDetailsViewModel detailsViewModel,
            IProjectsHandler projectsHandler,
            ITimeEntryHandler timeEntryHandler,
            IClientsHandler clientsHandler,
            IUserHandler userHandler,
            ILocalDataHandler localDataHandler,
            IDataAnalyticsHandler dataAnalyticsHandler,
            IHttpErrorHandler httpErrorHandler,
            IDispatcherWrapper dispatcherWrapper,
            Project editedProject = null
        ) : base(userHandler, detailsViewModel, timeEntryHandler , httpErrorHandler, dispatcherWrapper ,editedProject)
        {
            _projectsHandler = projectsHandler;
            _clientsHandler = clientsHandler;
            _localDataHandler = localDataHandler;
            _dataAnalyticsHandler = dataAnalyticsHandler;

            // Copies the handler's clients into a separate collection; SearchClients later
            // replaces it rather than changing the handler's list.
            Clients = new ObservableCollection<Client>(_clientsHandler.Clients);
            if (!IsEdit)
            {
                // New projects start public when either condition holds, and they get a random
                // palette color so the color is never empty at first.
                IsPublicProject = IsFree2026Plan || ActiveWorkspace.workspaceSettings.isProjectPublicByDefault;
                SetRandomColor();
            }
            else
            {
                IsPublicProject = editedProject.isPublic;
                Name = editedProject.name;
                // Matches the client by id; if the edited project's client is not in the list,
                // SelectedClient stays null and the form shows no client.
                SelectedClient = Clients.FirstOrDefault(x => x.id == editedProject.clientId);
                IsBillableByDefault = editedProject.billable;
                // Goes through ChooseColor so the stored color is normalized the same way
                // AnyChangesMade normalizes EditEntity.color; otherwise a case difference would
                // count as an unsaved change.
                ChooseColor(editedProject.color);
            }
        }

        [RelayCommand]
        public void OpenProjectColorPicker()
        {
            // StaysOpen = false closes the popup on an outside click; the picked color reaches
            // ProjectColor through ColorSelectedCommand, not through a return value.
            var colorDropdown = new Popup
            {
                Placement = PlacementMode.Mouse,
                Child = new ProjectColorPickerControl(ProjectColor)
                {
                    ColorSelectedCommand = ColorSelectedCommand
                },
                StaysOpen = false,
                AllowsTransparency = true,
                PopupAnimation = PopupAnimation.Slide
            };
            colorDropdown.IsOpen = true;
        }


        [RelayCommand]
        private void CreateClient()
        {
            // The editor receives this view model as its first argument, and its Owner is the
            // project dialog so the client modal sits above it; the call is not awaited, so this
            // method returns before the client dialog closes.
            ClientEditorView createClientView = new(new ClientEditorViewModel(this, DetailsViewModel, _clientsHandler,
                UserHandler, TimeEntryHandler, HttpErrorHandler, DispatcherWrapper ,_projectsHandler))
            {
                Owner = CreateProjectView
            };
            createClientView.ShowModalAsync();
        }
        
        /// <summary>
        /// Lazily created once and cached in the backing field, so bindings always get the same
        /// command instance.
        /// </summary>
        public ICommand ChooseColorCommand => _chooseColorCommand ??= new RenraNix.Commands.RelayCommand(ChooseColor);
        public ICommand ColorSelectedCommand => _colorSelectedCommand ??= new RenraNix.Commands.RelayCommand((color) =>
        {
            // Stores the value's ToString() as is, without NormalizeColor.
            ProjectColor = color.ToString();
        });

        public ICommand EditClientCommand => _editClientCommand ??= new RenraNix.Commands.RelayCommand((param) =>
        {
            // Ignores any command parameter that is not a Client, including null.
            if (param is not Client clientToEdit) return;
            ClientEditorView editClientView = new(new ClientEditorViewModel(this, DetailsViewModel, _clientsHandler, UserHandler, TimeEntryHandler, HttpErrorHandler, DispatcherWrapper, _projectsHandler, clientToEdit))
            {
                Owner = CreateProjectView
            };
            editClientView.ShowModalAsync();
        });
        
        /// <summary>
        /// The billable toggle shows only when editing; a new project takes its billable flag from
        /// the workspace setting instead.
        /// </summary>
        public bool BillableByDefaultVisible => IsEdit && BillableVisible;
        public Func<string, Task<IEnumerable<object>>> ClientsFilterSearchMethod => SearchClients;

        public string ClientWatermark =>
            StringUtil.GetEntityPlaceholderText(LocalizationStrings.Select, ClientCustomLabel);

        public string CreateClientCustomLabel =>
            StringUtil.GetEntityPlaceholderText(LocalizationStrings.AddEntity, ClientCustomLabel);

        public ProjectEditorView CreateProjectView { get; set; }

        /// <summary>
        /// A client with a blank name counts as no client, even when its id is set.
        /// </summary>
        public bool IsSelectedClientNull =>
            SelectedClient == null || string.IsNullOrWhiteSpace(SelectedClient.name);

        public bool IsEditClientVisible => CurrentUser.isAdmin;

        protected override string EntityName => ProjectCustomLabel;

        partial void OnSelectedClientChanged(Client value)
        {
            // Queued at application idle so every command's CanExecute is re-evaluated after the
            // selected client changes, for example to refresh the OK button state.
            DispatcherWrapper.InvokeAsync(Application.Current, CommandManager.InvalidateRequerySuggested,
                DispatcherCallData.ApplicationIdleForceInvokeDispatcherData);
        }

        protected override async Task<bool> CanProceedOkButtonClick()
        {
            try
            {
                if (!IsEdit)
                {
                    // Analytics are recorded on a background task that is not awaited, so they do
                    // not delay the check.
                    Task.Run(() => { _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Entry", "Add New Project", "Time Entry > Projects > Add"); });
                    
                    // An offline-style id is generated here; when online,
                    // GetCreateNewOkModalResult overwrites it with the id returned by the server.
                    _project = new Project
                    {
                        id = IdUtil.GenerateIdForNewOfflineEntry(),
                        name = TrimmedName,
                        isPublic = IsPublicProject,
                        clientId = string.IsNullOrEmpty(SelectedClient?.id) ? string.Empty : SelectedClient?.id,
                        clientName = string.IsNullOrEmpty(SelectedClient?.name) ? string.Empty : SelectedClient?.name,
                        color = ProjectColor,
                        billable = ActiveWorkspace.workspaceSettings.defaultBillableProjects,
                        workspaceId = ActiveWorkspace.id
                    };
                    if (!IsSelectedClientNull)
                    {
                        _project.client = SelectedClient;
                    }
                    else
                    {
                        // Without a real client the project gets a placeholder client with an
                        // empty id, named with the no-project grouping label, so grouping code
                        // always has a client object.
                        _project.client = new Client
                        {
                            id = string.Empty,
                            name = DetailsViewModel.TimeTrackerViewModel.NoProjectGroupingLabelText,
                            workspaceId = ActiveWorkspace.id
                        };
                    }

                    _project.SetValidClient(DetailsViewModel.TimeTrackerViewModel.NoProjectGroupingLabelText,
                        LocalizationStrings.Favorites);
                }

                // An edit that keeps the same name skips every duplicate check, even if the client
                // changed.
                if (IsEdit && EditEntity.name == TrimmedName)
                {
                    return true;
                }
                
                // if no client selected
                if (string.IsNullOrWhiteSpace(SelectedClient?.id))
                {
                    // if project without client exists locally
                    Project localProject = _projectsHandler.Projects
                        ?.FirstOrDefault(x => x.name.Equals(TrimmedName) && 
                                              string.IsNullOrEmpty(x.clientId));
                    // For a client-less project, a local match needs the same exact,
                    // case-sensitive name and an empty clientId; only when there is no local match
                    // is the server asked.
                    if (localProject == null)
                    {
                        // if project without client exists on server
                        if (await CheckIfProjectAlreadyExistsOnServerAsync())
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Setting EntityAlreadyExists and returning false keeps the dialog open
                        // instead of saving.
                        string message = $"Project with name '{TrimmedName}' already exists. Please, choose another one.";
                        GarlelioLogger.AddWarning(message);
                        EntityAlreadyExists = true;
                        return false;
                    }
                }
                else
                {
                    // if project with client exists
                    Project localProject = _projectsHandler.Projects
                        ?.FirstOrDefault(x => x.name != null && x.name.Equals(TrimmedName)
                                              && x.client != null && x.client.name != null 
                                              && x.client.name.Equals(SelectedClient.name));
                    // Projects with a client are matched locally by project name and client name,
                    // not by client id.
                    if (localProject == null)
                    {
                        // if project with same client exists on server
                        if (await CheckIfProjectAlreadyExistsOnServerAsync())
                        {
                            return false;
                        }
                    }
                    else
                    {
                        string message = $"Project '{TrimmedName}' with client '{SelectedClient.name}' already exists."
                                         + $" Please, choose another project name or client combination.";
                        GarlelioLogger.AddWarning(message);
                        EntityAlreadyExists = true;
                        return false;
                    }
                }
                
                return true;
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e, "Project exists check failed");
                // Any failure during the check blocks the save and is only logged.
                return false;
            }
        }

        protected override bool IsOkButtonEnabled()
        {
            // Needs unsaved changes and a trimmed name of at least two characters; for example,
            // "A" keeps OK disabled and "AB" enables it.
            return HasChangesToSave && !string.IsNullOrWhiteSpace(TrimmedName) && TrimmedName.Length > 1;
        }

        protected override bool AnyChangesMade()
        {
            // Without an edited entity, the dialog reports no changes.
            if (EditEntity == null)
            {
                return false;
            }
            // The dialog has changes if any one of name, visibility, billable flag, client id or
            // normalized color differs from the stored project.
            return !(StringUtil.AreEqual(EditEntity.name, TrimmedName)
                     && EditEntity.isPublic == IsPublicProject
                     && EditEntity.billable == IsBillableByDefault
                     && StringUtil.AreEqual(EditEntity.clientId, SelectedClient?.id)
                     && StringUtil.AreEqual(NormalizeColor(EditEntity.color), ProjectColor));
        }
        private async Task<bool> CheckIfProjectAlreadyExistsOnServerAsync()
        {
            // Offline, the server check is skipped and reports no duplicate, so only the local
            // check applies.
            if (_isOffline)
            {
                return false;
            }
            // The trimmed name is URL-encoded before it goes into the server lookup.
            string encodedNameForExactMatch = StringUtil.UrlEncode(TrimmedName);
            Project projectOnServer = await _projectsHandler.GetProjectByNameFromServerAsync(encodedNameForExactMatch);
            if (projectOnServer == null)
            {
                // project doesn't exist on server
                return false;
            }

            // A server project with the same name only counts as a duplicate when its client name
            // also matches; the two are compared with StringUtil.AreEqual, and a null
            // SelectedClient is compared as a null name.
            if (!StringUtil.AreEqual(SelectedClient?.name, projectOnServer.clientName))
            {
                // project name and client are different
                return false;
            }

            // project exists on server
            EntityAlreadyExists = true;
            return true;
        }

        private void ChooseColor(object colorHexadecimal)
        {
            // Null input is passed on as null and comes back unchanged from NormalizeColor.
            ProjectColor = NormalizeColor(colorHexadecimal?.ToString());
        }
        
        private void SetRandomColor()
        {
            try
            {
                // The upper bound of Random.Next is exclusive, so this picks a number from 1 to 9
                // and reads a resource key such as DefaultPickerColor3.
                int colorNumber = _random.Next(1, 10);
                ChooseColor(Application.Current.Resources[$"DefaultPickerColor{colorNumber}"]?.ToString());
            }
            catch (Exception e)
            {
                // A missing resource or a bad color value is logged, and ProjectColor keeps its
                // previous value.
                GarlelioLogger.AddError(e);
            }
        }

        private static string NormalizeColor(string colorHexadecimal)
        {
            // Null, empty or whitespace values are returned unchanged without parsing.
            if (string.IsNullOrWhiteSpace(colorHexadecimal))
            {
                return colorHexadecimal;
            }
            // Parsing and re-printing gives one canonical form; for example, "#ff0000" parses to
            // an RGB color and prints as "#FF0000", so colors that differ only in letter case
            // compare equal.
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(colorHexadecimal);
            return System.Drawing.ColorTranslator.ToHtml(color);
        }

        private async Task<IEnumerable<object>> SearchClients(string input)
        {
            return await MethodHelpers.PerformMethodSafeAsync(async () =>
            {
                // The callback swaps in a whole new Clients collection built from args.NewList,
                // which raises the property change; the search result itself is returned to the
                // caller.
                IEnumerable<object> clients = await _clientsHandler.GetSearchResultAsync(input, args =>
                {
                    ObservableCollection<Client> newList = new ObservableCollection<Client>();
                    foreach (var client in args.NewList)
                    {
                        newList.Add(client);
                    }

                    Clients = newList;
                });
                return clients;
            });
        }

        protected override Task<DialogResult<Project>> GetEditOkModalResult()
        {
            try
            {
                Task patchProjectTask = Task.CompletedTask;
                // The original state is copied before EditEntity is changed in place, so the patch
                // call receives both the old and the new project.
                Project originalProject = new Project(EditEntity);
                EditEntity.name = TrimmedName;
                EditEntity.color = ProjectColor;
                EditEntity.billable = IsBillableByDefault;
                EditEntity.isPublic = IsPublicProject;
                // Client fields change only when the selected client id differs from the stored
                // one; clearing the client sets an empty clientId but leaves the client object for
                // SetValidClient to handle.
                if (!StringUtil.AreEqual(EditEntity?.clientId, SelectedClient?.id))
                {
                    if (!IsSelectedClientNull)
                    {
                        EditEntity.client = SelectedClient;
                        EditEntity.clientId = SelectedClient.id;
                    }
                    else
                    {
                        EditEntity.clientId = string.Empty;
                    }

                    EditEntity.SetValidClient(DetailsViewModel.TimeTrackerViewModel.NoProjectGroupingLabelText,
                        LocalizationStrings.Favorites);
                }

                // Offline, patchProjectTask stays completed, so the local updates below still run
                // without a server call.
                if (!_isOffline)
                {
                    patchProjectTask = Task.Run(async () => await _projectsHandler
                    .PatchProjectAsync(originalProject, EditEntity, HttpErrorHandler));
                }

                // This background task is not awaited. The dialog result is returned straight
                // away, while local handlers, the project list and the current selection are
                // refreshed only after the patch succeeds.
                Task.Run(async () =>
                {
                    try
                    {
                        await patchProjectTask;
                        TimeEntryHandler.ProjectUpdated(EditEntity);
                        _projectsHandler.ProjectUpdated(EditEntity);
                        // The current selection is read before the list is refreshed and then set
                        // again, so the refresh does not lose it.
                        var selectedProject = DetailsViewModel.GetSelectedProject();
                        DetailsViewModel.RefreshProjectsListCollectionView();
                        await DetailsViewModel.SetSelectedProjectAsync(selectedProject, false);
                        ShowEntityUpdatedSnackbarMessage();
                        GarlelioLogger.AddInfo("Project successfully updated! New project name " + TrimmedName);
                    }
                    catch (Exception e)
                    {
                        // HttpWrapperException is not logged here; in every failure case the time
                        // tracking window is then closed.
                        if (e is not HttpWrapperException)
                        {
                            GarlelioLogger.AddError(e);
                        }
                        await GarlelioWindow.CloseRenraNixSafeAsync(
                            GarlelioWindowEnum.TIME_TRACKING);
                    }
                });
                // Returns the changed EditEntity right away, before the background save has
                // finished.
                return Task.FromResult<DialogResult<Project>>(new(EditEntity, false));
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                // If setup fails before the background task starts, the result carries no project.
                return Task.FromResult<DialogResult<Project>>(new(null, false));
            }
        }

        protected override Task<DialogResult<Project>> GetCreateNewOkModalResult()
        {
            try
            {
                Task createProjectTask = Task.CompletedTask;
                if (_isOffline)
                {
                    // Offline, the project is only marked for a later insert and keeps its
                    // generated local id.
                    _project.SetSaveOperation(SaveOperation.INSERT);
                }
                else
                {
                    createProjectTask = Task.Run(async () =>
                    {
                        // The id returned by the server replaces the generated one before any
                        // later step reads _project.id.
                        _project.id = await _projectsHandler.AddOrUpdateProjectAsync(_project, HttpErrorHandler);
                        return _project.id;
                    });
                }

                Task.Run(async () =>
                {
                    try
                    {
                        // Waiting for the create first makes the project list and the roles below
                        // receive the final id.
                        await createProjectTask;
                        _projectsHandler.Projects.Add(_project);
                        // Each role whose role value is "PROJECT_MANAGER" gets the new project id
                        // added to its entities; when there are no roles, this step is skipped.
                        List<Role> roles = _localDataHandler?.DataContainer?.Roles?.userRoles;
                        if (roles != null && roles.Count > 0)
                        {
                            IEnumerable<Role> projectManagerRoles = _localDataHandler.DataContainer.Roles
                                .userRoles?.Where(x => x.role == "PROJECT_MANAGER");
                            if (projectManagerRoles != null)
                            {
                                foreach (Role role in projectManagerRoles)
                                {
                                    role.entities.Add(new RoleEntities() { id = _project.id });
                                }
                            }
                        }
                        // The new project is selected in the details view once it has been added
                        // to the list.
                        await DetailsViewModel.SetSelectedProjectAsync(_project, true);
                    }
                    catch (Exception e)
                    {
                        if (e is not HttpWrapperException)
                        {
                            GarlelioLogger.AddError(e);
                        }
                        await GarlelioWindow.CloseRenraNixSafeAsync(
                            GarlelioWindowEnum.TIME_TRACKING);
                    }
                });
                // Returns the new project while the save is still running in the background.
                return Task.FromResult<DialogResult<Project>>(new(_project, false));
            }
            catch (Exception e)
            {
                GarlelioLogger.AddError(e);
                return Task.FromResult<DialogResult<Project>>(new(null, false));
            }
        }
    }
}
