/*
 * Passes an HTTP error response to the wrapped handler given at construction only when its data
 * reports 401 Unauthorized. Every other case completes at once with the default result, including
 * a null response, null data or any other status.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using System.Net;
using System.Threading.Tasks;

namespace RenraNix.Handlers.HttpErrorHandlers;

public class BulkAddAutoTrackerHttpErrorHandler : IHttpErrorHandler
{
    private readonly IHttpErrorHandler _globalHttpErrorHandler;
    public BulkAddAutoTrackerHttpErrorHandler(IHttpErrorHandler globalHttpErrorHandler)
    {
        _globalHttpErrorHandler = globalHttpErrorHandler;
    }

    public HttpResponseData LastErrorReponseData { get; set; }

    public Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> response)
    {
        if (response == null)
        {
            return Task.FromResult<TResult>(default);
        }

        var data = response.Data;
        if (data is not null && data.StatusCode == HttpStatusCode.Unauthorized)
        {
            return _globalHttpErrorHandler.HandleErrorResponseAsync(response);
        }

        return Task.FromResult<TResult>(default);
    }
}
