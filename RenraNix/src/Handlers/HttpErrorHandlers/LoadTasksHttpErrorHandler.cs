/*
 * Wraps the global error handler while one project's tasks are loaded. A 403 marks that project as
 * permission-denied and returns the default result, so no global modal, logout or
 * HttpWrapperException follows. Every other non-null response goes to the global handler.
 */
using System.Net;
using System.Threading.Tasks;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.HttpErrorHandlers;

public class LoadTasksHttpErrorHandler : IHttpErrorHandler
{
    private readonly IHttpErrorHandler _globalHttpErrorHandler;
    private readonly Project _project;

    public LoadTasksHttpErrorHandler(IHttpErrorHandler globalHttpErrorHandler, Project project)
    {
        _globalHttpErrorHandler = globalHttpErrorHandler;
        _project = project;
    }

    public HttpResponseData LastErrorReponseData { get; set; }

    public Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> response)
    {
        if (response == null)
        {
            return Task.FromResult<TResult>(default(TResult));
        }

        // A response with null Data does not match this pattern and is delegated.
        if (response.Data is { StatusCode: HttpStatusCode.Forbidden })
        {
            _project.PermissionDenied = true;
            return Task.FromResult<TResult>(default(TResult));
        }

        return _globalHttpErrorHandler.HandleErrorResponseAsync(response);
    }
}
