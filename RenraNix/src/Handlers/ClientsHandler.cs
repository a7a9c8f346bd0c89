/*
 * Keeps the workspace's client list, reading it from the server when online or from the local data
 * container when offline, and writes clients back to the server. LoadClientsAsync fills Clients
 * and mirrors the list into the local container. Searches and offline edits then work on that
 * shared list: ClientUpdated marks offline edits with a save operation, and SyncClientsAsync later
 * uploads them once online and re-links the affected projects. Most server calls pass through the
 * base class's PerformHandlerAction helpers.
 */
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using RenraNix.Extensions;
using RenraNix.Handlers.Base;
using RenraNix.Handlers.Interfaces;
using RenraNix.Localization;
using RenraNix.ViewModels.Base;
using RenraNix.ViewModels.Interfaces;

namespace RenraNix.Handlers;

public class ClientsHandler : RenraNixHandlerBase, IClientsHandler, ITimeTrackerViewModelAware
{
    /// <summary>
    /// Kept alongside the base class's UserHandler. This class calls the same instance by both
    /// names.
    /// </summary>
    private IUserHandler _userHandler;
    private IHttpErrorHandler _httpErrorHandler;
    private ILocalDataHandler _localDataHandler;

    public ClientsHandler(IUserHandler userHandler, IHttpErrorHandler httpErrorHandler, ILocalDataHandler localDataHandler) : base(userHandler)
    {
        _userHandler = userHandler;
        _httpErrorHandler = httpErrorHandler;
        _localDataHandler = localDataHandler;
    }

    /// <summary>
    /// Read for the offline flag and a grouping label. ClientUpdated, GetSearchResultAsync,
    /// LoadClientsAsync and SyncClientsAsync use it without a null check, so it must be set before
    /// they run.
    /// </summary>
    public ITimeTrackerViewModel TimeTrackerViewModel { get; set; }

    /// <summary>
    /// Null until LoadClientsAsync assigns it. Search, update and sync all return early while it is
    /// null.
    /// </summary>
    public List<Client> Clients { get; set; }

    /// <summary>
    /// Returns the id the server gives the client. It returns an empty string when there is no
    /// active workspace id, when offline or when the client is null, and null when the server
    /// response is null.
    /// </summary>
    public Task<string> AddOrUpdateClientAsync(Client client)
    {
        // Checked here as well, so SyncClientsAsync's call to this method also gets an empty
        // string while offline.
        if (string.IsNullOrEmpty(ViewModelBase.ActiveWorkspace?.id) || TimeTrackerViewModel?.IsOffline == true || client == null)
        {
            return Task.FromResult(string.Empty);
        }

        return PerformHandlerActionWithResultAsync(async () =>
        {
            // New clients are sent with POST and existing ones with PUT. The workspace id is the
            // same for both.
            if (client.IsNew())
            {
                return (await UserHandler.PostClient(client,
                    ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler)))?.id;
            }

            return (await UserHandler.PutClient(client,
                ViewModelBase.ActiveWorkspace?.id,
                ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler)))?.id;
        }, string.Empty);
    }

    /// <summary>
    /// Finds the loaded client with the same id and copies the new values onto it. Nothing happens
    /// if no loaded client matches.
    /// </summary>
    public void ClientUpdated(Client updatedClient)
    {
        if (updatedClient == null || Clients == null || Clients.Count <= 0)
        {
            return;
        }

        var client = Clients.FirstOrDefault(x => x.id == updatedClient.id);
        client?.UpdateClientProperties(updatedClient);

        // Offline edits are tagged UPDATE so that SyncClientsAsync uploads them once the app is
        // back online.
        if (TimeTrackerViewModel.IsOffline && client != null)
        {
            client.SetSaveOperation(Garlelio.Shared.Enums.SaveOperation.UPDATE);
        }
    }

    /// <summary>
    /// Returns null only when no clients have been loaded.
    /// </summary>
    public async Task<IEnumerable<object>> GetSearchResultAsync(string inputText, Action<EnumerableChangedEventArgs<Client>> listModifiedAction = null,
        Predicate<Client> additionalFilter = null)
    {
        if (Clients == null)
        {
            return null;
        }

        return await PerformHandlerActionWithResultAsync(async delegate ()
        {
            // Online searches go to the server with the URL-encoded text. If the server returns
            // null, the search falls back to a case-insensitive substring match over the loaded
            // list.
            if (!TimeTrackerViewModel.IsOffline)
            {
                //clients
                List<Client> clients =
                    await _userHandler.GetClientsSearch(ViewModelBase.ActiveWorkspace?.id, StringUtil.UrlEncode(inputText),
                        ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));
                if (clients == null)
                {
                    return Clients.Where(client => client.name.Contains(inputText, StringComparison.OrdinalIgnoreCase)).FilterEnumerable(additionalFilter);
                }

                //Add clients to Clients list
                List<Client> newClients = new List<Client>();
                foreach (var client in clients)
                {
                    // Server results are merged into Clients by exact, case-sensitive name. For
                    // example, with "Acme" loaded and a server result of "Acme" and "Beta", only
                    // "Beta" is appended and reported.
                    if (Clients.FirstOrDefault(x => x.name.Equals(client.name)) == null)
                    {
                        Clients.Add(client);
                        newClients.Add(client);
                    }
                }

                //Activate listModifiedAction if needed
                if (newClients.Count > 0)
                {
                    // The callback is raised only when at least one client was appended. It gets
                    // the whole list together with just the new clients.
                    listModifiedAction?.Invoke(new EnumerableChangedEventArgs<Client>(Clients,
                        newClients));
                }

                // The result is the server's matches, not the merged list. Matches already present
                // by name are returned as the server's objects.
                return clients?.FilterEnumerable(additionalFilter);
            }
            else
            {
                return Clients.Where(client => client.name.Contains(inputText, StringComparison.OrdinalIgnoreCase))
                    .FilterEnumerable(additionalFilter);
            }
        });
    }

    public Task LoadClientsAsync(bool includeArchivedClients = false)
    {
        return PerformHandlerActionWithoutResultAsync(async () =>
        {
            List<Client> state;
            if (TimeTrackerViewModel.IsOffline)
            {
                // Offline loads read the list that an earlier load stored in the local container.
                state = _localDataHandler.DataContainer.Clients;
            }
            else
            {
                state = await _userHandler.GetClients(ViewModelBase.ActiveWorkspace?.id,
                    ViewModelBase.CreateDefaultApiConfigData(_httpErrorHandler));
            }

            // Archived clients are dropped unless requested. Because the filtered list is written
            // back to the container, an offline load without archived clients also drops them from
            // it.
            state = !includeArchivedClients ? state?.Where(x => !x.archived).ToList() : state;
            Clients = state;
            _localDataHandler.DataContainer.Clients = Clients;
        });
    }

    public async Task SyncClientsAsync(IList<Project> projectsList)
    {
        if (TimeTrackerViewModel.IsOffline || Clients == null)
        {
            return;
        }

        // Positions are collected up front so that entries can be replaced in place while looping.
        var unsavedClientIndexes = Clients.GetIndexes(client => client != null && client.IsUnsaved());
        if (unsavedClientIndexes == null || unsavedClientIndexes.Count <= 0)
        {
            return;
        }

        GarlelioLogger.AddDebug($"Syncing {unsavedClientIndexes.Count} clients from offline mode.");
        for (int i = 0; i < unsavedClientIndexes.Count; i++)
        {
            var client = Clients[unsavedClientIndexes[i]];
            try
            {
                // The old id, which may be a local one, is saved before it changes so that
                // projects still pointing at it can be found.
                var prevClientId = client.id;
                string clientId = null;
                // Only INSERT and UPDATE are handled. Any other operation leaves clientId null.
                switch (client.SaveOperation)
                {
                    case Garlelio.Shared.Enums.SaveOperation.INSERT:
                    case Garlelio.Shared.Enums.SaveOperation.UPDATE:
                        //check if client already exists
                        var existingClient = await _userHandler.GetClientByName(client.name, ViewModelBase.ActiveWorkspace?.id, ViewModelBase.CreateDefaultApiConfigData());
                        if (existingClient != null && existingClient.id != client.id)
                        {
                            // Another client with the same name already exists on the server, so
                            // the local entry is replaced by it rather than creating a duplicate.
                            // When the match is this client (an offline edit that kept its name),
                            // the edit is uploaded instead.
                            Clients[unsavedClientIndexes[i]] = existingClient;
                            clientId = existingClient.id;
                        }
                        else
                        {
                            clientId = await AddOrUpdateClientAsync(client);
                        }

                        break;
                }

                // Without an id from the server (another save operation, or a failed upload) the
                // client keeps its id and operation and is tried again on the next sync.
                if (string.IsNullOrEmpty(clientId))
                    continue;

                // This touches the list slot, which may now hold the server's existing client
                // rather than the local one.
                Clients[unsavedClientIndexes[i]].SaveOperation = Garlelio.Shared.Enums.SaveOperation.NONE;
                Clients[unsavedClientIndexes[i]].id = clientId;
                if (projectsList != null)
                {
                    var archived = Clients[unsavedClientIndexes[i]].archived;
                    // A project matches by its clientId or by its embedded client's id. Projects
                    // of an archived client lose their client link instead of being moved to the
                    // new id.
                    foreach (var project in projectsList.Where(x => x.clientId == prevClientId || x.client?.id == prevClientId))
                    {
                        //by doing this it's like it never existed with a new name
                        project.clientId = archived ? string.Empty : clientId;
                        project.client = archived ? null : Clients[unsavedClientIndexes[i]];
                        project.SetValidClient(TimeTrackerViewModel.NoProjectGroupingLabelText, LocalizationStrings.Favorites);

                        // Projects that are not already unsaved are marked UPDATE so that the new
                        // client link is uploaded with them.
                        if (!project.IsUnsaved())
                        {
                            project.SaveOperation = Garlelio.Shared.Enums.SaveOperation.UPDATE;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged per client, so one failing client does not stop the rest
                // from syncing.
                GarlelioLogger.AddError(e, $"Client with index {i} and name {client?.name} failed to sync");
            }
        }
    }
}
