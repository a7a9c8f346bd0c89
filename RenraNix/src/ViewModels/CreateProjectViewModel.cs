/*
 * Backs the modal that creates a project. The constructor loads the client list, sets the public
 * flag and applies a default color, and commands open a color picker popup or a nested
 * client-creation modal. On OK, CanProceedOkButtonClick builds the new project into _project and
 * rejects a duplicate found locally or on the server. GetOkModalResult reads that field, which
 * only CanProceedOkButtonClick sets, so the validation step has to run first. The dialog result is
 * returned at once, while the server save, the list update, the project-manager role update and
 * selecting the new project run in the background.
 */
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.Controls;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;
using RenraNix.View;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RenraNix.DispatcherWrapper;

namespace RenraNix.ViewModels
{
    public partial class CreateProjectViewModel : CreateEntityModalViewModelBase<Project>, ICreateProjectViewModel
    {
        private readonly IClientsHandler _clientsHandler;
        private readonly IDataAnalyticsHandler _dataAnalyticsHandler;
        private readonly IProjectsHandler _projectsHandler;
        private readonly Garlelio.Shared.Handlers.Interfaces.ILocalDataHandler _localDataHandler;
        private ICommand _chooseColorCommand;
        private ICommand _colorSelectedCommand;
        /// <summary>
        /// Only CanProceedOkButtonClick assigns this, and GetOkModalResult reads it to build the
        /// dialog result.
        /// </summary>
        private Project _project;

        public CreateProjectViewModel(
            IDetailsViewModel detailsViewModel,
            IProjectsHandler projectsHandler,
            IClientsHandler clientsHandler,
            Garlelio.Shared.Handlers.Interfaces.IUserHandler userHandler,
            Garlelio.Shared.Handlers.Interfaces.ILocalDataHandler localDataHandler,
            IDataAnalyticsHandler dataAnalyticsHandler,
            Garlelio.Shared.Handlers.Interfaces.IHttpErrorHandler httpErrorHandler,
            IDispatcherWrapper dispatcherWrapper)
            : base(userHandler, detailsViewModel, httpErrorHandler, dispatcherWrapper)
        {
            _projectsHandler = projectsHandler;
            _clientsHandler = clientsHandler;
            _localDataHandler = localDataHandler;
            _dataAnalyticsHandler = dataAnalyticsHandler;
            Clients = new ObservableCollection<Client>( _clientsHandler.Clients);
            // On the free plan the project is always public; otherwise the workspace default
            // decides.
            IsPublicProject = IsFree2026Plan || ActiveWorkspace.workspaceSettings.isProjectPublicByDefault;
            // The resource value goes through ChooseColor so the starting color is in the same
            // HTML form that ColorTranslator produces.
            ChooseColor(Application.Current.Resources["DefaultPickerColor5"].ToString());
        }

        /// <summary>
        /// Created on first access and cached, so every binding reuses one command instance.
        /// </summary>
        public ICommand ChooseColorCommand => _chooseColorCommand ??= new RenraNix.Commands.RelayCommand(ChooseColor);
        /// <summary>
        /// The picker control calls this and the value is stored as its string form, without the
        /// ColorTranslator round-trip that ChooseColor applies.
        /// </summary>
        public ICommand ColorSelectedCommand => _colorSelectedCommand ??= new RenraNix.Commands.RelayCommand(color =>
        {
            ProjectColor = color.ToString();
        });

        [ObservableProperty]
        private ObservableCollection<Client> _clients;
        [ObservableProperty]
        private bool _isPublicProject;
        [ObservableProperty]
        private string _projectColor;
        [ObservableProperty]
        private Client _selectedClient;

        #region Commands
        [RelayCommand]
        public void OpenProjectColorPicker()
        {
            // Opens at the mouse and closes on an outside click because StaysOpen is false. The
            // picker starts from the current color and writes a choice back through
            // ColorSelectedCommand.
            Popup popup = new Popup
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
            popup.IsOpen = true;
        }

        [RelayCommand]
        private void CreateClient()
        {
            // The nested modal receives this view model, and its owner is CreateProjectView, a
            // property assigned from outside this class. ShowModalAsync is not awaited, so the
            // command returns while the modal is still open.
            new CreateClientView(new CreateClientViewModel(this, _clientsHandler, UserHandler, HttpErrorHandler, DispatcherWrapper))
            {
                Owner = CreateProjectView
            }.ShowModalAsync();
        }
        #endregion

        /// <summary>
        /// Exposed as a delegate so a search control can call SearchClients with the typed text.
        /// </summary>
        public Func<string, Task<System.Collections.Generic.IEnumerable<object>>> ClientsFilterSearchMethod => SearchClients;

        public string ClientWatermark => StringUtil.FirstLetterToUpper(string.Format(LocalizationStrings.SearchEntity, ClientCustomLabel));

        public string CreateClientCustomLabel => StringUtil.GetEntityPlaceholderText(LocalizationStrings.AddEntity, ClientCustomLabel);

        public CreateProjectView CreateProjectView { get; set; }
        /// <summary>
        /// A client with a blank name counts as no client, even if it has an id.
        /// </summary>
        public bool IsSelectedClientNull => SelectedClient == null || string.IsNullOrWhiteSpace(SelectedClient.name);

        protected override string EntityName => ProjectCustomLabel;

        #region Methods

        protected override async Task<bool> CanProceedOkButtonClick()
        {
            try
            {
                // Fire-and-forget, so analytics never delays validation and its failures never
                // reach the catch below.
                _ = Task.Run(() => _dataAnalyticsHandler.SaveSingleDataAnalytics("Time Entry", "Add New Project", "Time Entry > Projects > Add"));
                // The id is a locally generated offline id. When online, GetOkModalResult replaces
                // it with the id returned by the server.
                _project = new Project
                {
                    id = Garlelio.Shared.Helpers.IdUtil.GenerateIdForNewOfflineEntry(),
                    name = TrimmedName,
                    isPublic = IsPublicProject,
                    clientId = string.IsNullOrEmpty(SelectedClient?.id) ? string.Empty : SelectedClient?.id,
                    clientName = string.IsNullOrEmpty(SelectedClient?.name) ? string.Empty : SelectedClient?.name,
                    color = ProjectColor,
                    billable = ActiveWorkspace.workspaceSettings.defaultBillableProjects,
                    workspaceId = ActiveWorkspace?.id
                };
                if (!IsSelectedClientNull)
                {
                    _project.client = SelectedClient;
                }
                else
                {
                    // With no usable client, a placeholder client is attached whose empty id marks
                    // it as none and whose name is the "no project" grouping label.
                    _project.client = new Client
                    {
                        id = string.Empty,
                        name = DetailsViewModel.TimeTrackerViewModel.NoProjectGroupingLabelText,
                        workspaceId = ActiveWorkspace?.id
                    };
                }

                _project.SetValidClient(DetailsViewModel.TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);

                #region Validations
                // The branch depends on the client id, while IsSelectedClientNull checks the name.
                // A client with an id but a blank name therefore gets the with-client duplicate
                // check below.
                if (string.IsNullOrWhiteSpace(SelectedClient?.id))
                {
                    // Without a client, a local duplicate is a project with exactly the same name
                    // (case-sensitive) and an empty clientId.
                    if (_projectsHandler.Projects?.FirstOrDefault(x => x.name.Equals(_project.name) && string.IsNullOrEmpty(x.clientId)) != null)
                    {
                        GarlelioLogger.AddWarning($"Project with name '{TrimmedName}' already exists. Please, choose another one.");
                        EntityAlreadyExists = true;
                        return false;
                    }

                    // The server check runs only after the local check passes, and it sets
                    // EntityAlreadyExists itself.
                    if (await CheckIfProjectAlreadyExistsOnServerAsync())
                        return false;
                }
                else
                {
                    // With a client, a duplicate is matched by project name plus client name, not
                    // client id. Entries with a null name or client are skipped.
                    if (_projectsHandler.Projects?.FirstOrDefault(x => x.name != null && x.name.Equals(_project.name) && x.client != null && x.client.name != null && x.client.name.Equals(SelectedClient.name)) != null)
                    {
                        GarlelioLogger.AddWarning($"Project '{TrimmedName}' with client '{SelectedClient.name}' already exists. Please, choose another project name or client combination.");
                        EntityAlreadyExists = true;
                        return false;
                    }

                    if (await CheckIfProjectAlreadyExistsOnServerAsync())
                        return false;
                }
                #endregion

                return true;
            }
            catch (Exception e)
            {
                // Any failure, including the server lookup, is logged and blocks the dialog from
                // proceeding.
                Garlelio.Shared.Logger.GarlelioLogger.AddError(e, $"Project exists check failed for entered name {TrimmedName}");
                return false;
            }
        }

        protected override Task<DialogResult<Project>> GetOkModalResult()
        {
            try
            {
                // Starts completed so the offline path's background continuation runs without
                // waiting.
                Task createProjectTask = Task.CompletedTask;
                if (_isOffline)
                {
                    // Offline, the project is not sent; it keeps its local id and is only marked
                    // as an insert.
                    _project.SetSaveOperation(Garlelio.Shared.Enums.SaveOperation.INSERT);
                }
                else
                {
                    createProjectTask = Task.Run(async () =>
                    {
                        // Runs off the UI thread; the server's id overwrites the local one before
                        // the continuation uses _project.
                        _project.id = await _projectsHandler.AddOrUpdateProjectAsync(_project, HttpErrorHandler);
                    });
                }

                // Not awaited: the dialog closes first, then this waits for the save so the list,
                // roles and selection see the final id. If the save throws, none of these steps
                // run, and HttpWrapperException is not logged.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await createProjectTask;
                        _projectsHandler.Projects.Add(_project);
                        DetailsViewModel.RefreshProjectsListCollectionView();
                        // assign one project to the user
                        if (_localDataHandler?.DataContainer?.Roles?.userRoles != null && _localDataHandler.DataContainer.Roles.userRoles.Count > 0)
                        {
                            // Each PROJECT_MANAGER entry gets the new project id added to its
                            // entities.
                            var pm = _localDataHandler.DataContainer.Roles.userRoles.Where(x => x.role == "PROJECT_MANAGER");
                            if (pm != null)
                            {
                                foreach (var p in pm)
                                {
                                    p.entities.Add(new RoleEntities() { id = _project.id });
                                }
                            }
                        }
                        // Selection happens after the project is in the handler list and the list
                        // view is refreshed.
                        await DetailsViewModel.SetSelectedProjectAsync(_project, true);
                    }
                    catch (Exception e)
                    {
                        if (e is not HttpWrapperException)
                            Garlelio.Shared.Logger.GarlelioLogger.AddError(e);
                    }
                });

                // Returns the same object the background task mutates, so its id can still change
                // after the dialog closes.
                return Task.FromResult(new DialogResult<Project>(_project, false));
            }
            catch (Exception e)
            {
                Garlelio.Shared.Logger.GarlelioLogger.AddError(e);
                return Task.FromResult(new DialogResult<Project>(null, false));
            }
        }

        protected override bool IsOkButtonEnabled()
        {
            // At least two characters after trimming: "A" keeps OK disabled, "Ab" enables it.
            return !string.IsNullOrWhiteSpace(TrimmedName) && TrimmedName.Length > 1;
        }

        private async Task<bool> CheckIfProjectAlreadyExistsOnServerAsync()
        {
            // Offline, only the local duplicate check applies.
            if (_isOffline)
            {
                return false;
            }

            string encodedProjectName = StringUtil.UrlEncode(TrimmedName);
            // No project with that name on the server means no duplicate.
            if (await _projectsHandler.GetProjectByNameFromServerAsync(encodedProjectName) is not Project projectFromServer)
                return false;

            // A same-named server project is a duplicate only if its client name matches. With no
            // selected client, null is compared against the server project's client name.
            if (!StringUtil.AreEqual(SelectedClient?.name, projectFromServer.clientName))
                return false;

            EntityAlreadyExists = true;
            return true;
        }
        private void ChooseColor(object colorHexadecimal)
        {
            // Accepts any HTML color string; "#ff0000" comes back as "#FF0000". A string that
            // cannot be parsed throws, including from the constructor.
            var color = ColorTranslator.FromHtml(colorHexadecimal.ToString());
            ProjectColor = ColorTranslator.ToHtml(color);
        }
        private async Task<IEnumerable<object>> SearchClients(string input)
        {
            // Failures inside the search are handled by PerformMethodSafeAsync rather than thrown
            // to the search control.
            return await MethodHelpers.PerformMethodSafeAsync(async () =>
            {
                return await _clientsHandler.GetSearchResultAsync(input, args =>
                {
                    var clients = new ObservableCollection<Client>();
                    foreach (var client in args.NewList)
                        clients.Add(client);
                    // The whole collection is replaced rather than edited, so the generated
                    // property raises a change notification and bindings pick up the new list.
                    Clients = clients;
                });
            });
        }
        #endregion
    }
}
