/*
 * Declares showing a workspace-locked modal and changing workspace from a ChangeWorkspaceConfig,
 * both asynchronously.
 */
using Garlelio.Shared.Model.Config;

using System.Threading.Tasks;

namespace RenraNix.Handlers.Interfaces
{
    public interface IWorkspaceHandler : ITimeTrackerViewModelAware
    {
        Task ShowWorkspaceLockedModalAsync ();
        Task ChangeWorkspaceAsync (ChangeWorkspaceConfig config);
    }
}
