/*
 * Declares a client handler bound to the time-tracker view model. It keeps a settable client list
 * and offers async loading, search, saving and syncing against projects, plus a hook for one
 * updated client.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Garlelio.Shared.EventArguments;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.Interfaces
{
    public interface IClientsHandler : ITimeTrackerViewModelAware
    {
        List<Client> Clients { get; set; }

        Task<string> AddOrUpdateClientAsync (Client client);

        /// <summary>
        /// The change callback and the extra filter both default to null, so callers may pass only
        /// the search text.
        /// </summary>
        Task<IEnumerable<object>> GetSearchResultAsync (
            string inputText,
            System.Action<EnumerableChangedEventArgs<Client>> listModifiedAction = null,
            System.Predicate<Client> additionalFilter = null);

        Task LoadClientsAsync (bool includeArchivedClients = false);

        Task SyncClientsAsync (IList<Project> projects);

        void ClientUpdated (Client updatedClient);
    }
}
