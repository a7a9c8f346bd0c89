/*
 * Backs the create-client modal. A name check rejects a trimmed name already in the clients
 * handler's list or, when online, found on the server. The result builder creates a Client with a
 * generated offline id and returns it at once. When online, a background server insert replaces
 * that id; when offline, the client is only marked as an INSERT. A fire-and-forget task then adds
 * the client to the shared create-project view model's list, selects it there, and appends it to
 * the handler's list.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Exceptions;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using RenraNix.Handlers.Interfaces;
using RenraNix.View.Modals.Base;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using RenraNix.DispatcherWrapper;
using CommunityToolkit.Mvvm.Input;
using System.Windows;

namespace RenraNix.ViewModels;

public class CreateClientViewModel : CreateEntityModalViewModelBase<Client>
{
    private readonly ICreateProjectViewModel _createProjectViewModel;
    private readonly IClientsHandler _clientsHandler;

    public CreateClientViewModel(ICreateProjectViewModel createProjectViewModel, 
        IClientsHandler clientsHandler, 
        IUserHandler userHandler, 
        IHttpErrorHandler httpErrorHandler, 
        IDispatcherWrapper dispatcherWrapper)
        : base(userHandler, null, httpErrorHandler, dispatcherWrapper)
    {
        _createProjectViewModel = createProjectViewModel;
        _clientsHandler = clientsHandler;
    }

    protected override string EntityName => ViewModelBase.ClientCustomLabel;

    protected override async Task<bool> CanProceedOkButtonClick()
    {
        try
        {
            // String Equals is an exact, case-sensitive match, so "Acme" and "acme" both pass. A
            // null Clients list skips the local check.
            var client = _clientsHandler.Clients?.FirstOrDefault(x => x.name.Equals(TrimmedName));
            var alreadyExistsMessage = $"Client with name '{TrimmedName}' already exists. Please, choose another one.";
            if (client != null)
            {
                GarlelioLogger.AddError(null, alreadyExistsMessage);
                // A local duplicate sets the flag and logs an error; a server duplicate below only
                // logs info, because the helper sets the flag itself.
                EntityAlreadyExists = true;
                return false;
            }

            if (await CheckIfClientAlreadyExistsOnServerAsync())
            {
                GarlelioLogger.AddInfo(alreadyExistsMessage);
                return false;
            }
            return true;
        }
        catch (Exception exception)
        {
            // Any failure, including a failed server lookup, returns false and so blocks the OK
            // path.
            GarlelioLogger.AddError(exception, $"Client exists check failed for client name {TrimmedName}");
            return false;
        }
    }

    protected override Task<DialogResult<Client>> GetOkModalResult()
    {
        try
        {
            // The generated offline id is overwritten when the online insert returns, which can
            // happen after this method has already returned the client.
            var client = new Client
            {
                id = IdUtil.GenerateIdForNewOfflineEntry(),
                name = TrimmedName,
                workspaceId = ViewModelBase.ActiveWorkspace?.id,
            };
            var addClientTask = Task.CompletedTask;
            if (ViewModelBase._isOffline)
            {
                client.SetSaveOperation(SaveOperation.INSERT);
            }
            else
            {
                // The server call is started but not awaited here, so returning the dialog result
                // does not wait on the network.
                addClientTask = Task.Run(async () => client.id = await _clientsHandler.AddOrUpdateClientAsync(client));
            }

            //NOTE: Fire-and-forget
            Task.Run(async () =>
            {
                try
                {
                    // Awaiting the insert first means the lists below receive the client only
                    // after the insert succeeds; if it throws, nothing is added.
                    await addClientTask;
                    // Only the Clients collection change is dispatched to the UI thread;
                    // SelectedClient and the handler list are set on the background thread.
                    await DispatcherWrapper.InvokeAsync(Application.Current, () =>
                    {
                        _createProjectViewModel.Clients.Add(client);
                    });
                    _createProjectViewModel.SelectedClient = client;
                    _clientsHandler.Clients?.Add(client);
                }
                catch (Exception exception)
                {
                    // HttpWrapperException failures are not logged here; all other exceptions are.
                    if (exception is not HttpWrapperException)
                    {
                        GarlelioLogger.AddError(exception, null);
                    }
                }
            });

            return Task.FromResult(new DialogResult<Client>(client));
        }
        catch (Exception exception)
        {
            GarlelioLogger.AddError(exception, null);
            return Task.FromResult(new DialogResult<Client>(null));
        }
    }

    protected override bool IsOkButtonEnabled()
    {
        // A name of only spaces, such as "   ", keeps OK disabled.
        return !string.IsNullOrWhiteSpace(TrimmedName);
    }

    private void AddClientToList(Client client)
    {
        _clientsHandler.Clients?.Add(client);
        _createProjectViewModel.Clients?.Add(client);
    }

    private async Task<bool> CheckIfClientAlreadyExistsOnServerAsync()
    {
        // When offline, only the local list check applies.
        if (ViewModelBase._isOffline) //Then we cannot do this check
        {
            return false;
        }
        var encodedClientName = StringUtil.UrlEncode(TrimmedName);
        var client = await UserHandler.GetClientByName(encodedClientName, ViewModelBase.ActiveWorkspace?.id,
            ViewModelBase.CreateDefaultApiConfigData(HttpErrorHandler));
        if (client == null)
        {
            return false;
        }
        // Any server match counts as a duplicate, but only a non-archived one is added to the
        // local and create-project lists.
        EntityAlreadyExists = true;
        if (!client.archived)
        {
            AddClientToList(client);
        }
        return true;
    }
}
