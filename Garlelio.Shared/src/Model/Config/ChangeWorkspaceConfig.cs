/*
 * Pairs the target workspace id with the error handler for that workspace change; both are stored
 * as given, without checks.
 */
using Garlelio.Shared.Handlers.Interfaces;

namespace Garlelio.Shared.Model.Config
{
    public class ChangeWorkspaceConfig
    {
        public ChangeWorkspaceConfig(string workspaceId, IHttpErrorHandler httpErrorHandler)
        {
            WorkspaceId = workspaceId;
            HttpErrorHandler = httpErrorHandler;
        }

        public string WorkspaceId { get; set; }
        public IHttpErrorHandler HttpErrorHandler { get; set; }
    }
}
