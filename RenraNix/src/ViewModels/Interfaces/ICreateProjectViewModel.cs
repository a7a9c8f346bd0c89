/*
 * Exposes a read-only client collection and a settable selected client for project creation.
 */
using Garlelio.Shared.Model;
using System.Collections.ObjectModel;

namespace RenraNix.ViewModels.Interfaces
{
    public interface ICreateProjectViewModel : IViewModelBase
    {
        ObservableCollection<Client> Clients { get; }

        Client SelectedClient { get; set; }
    }
}
