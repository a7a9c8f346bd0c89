/*
 * Handles login errors quietly. A no-internet failure invokes the supplied callback, and every
 * response, including null, completes with the default result instead of going through the global
 * handler's logout and modals.
 */
using System;
using System.Threading.Tasks;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;

namespace RenraNix.Handlers.HttpErrorHandlers;

public class LoginHttpErrorHandler : IHttpErrorHandler
{
    private readonly Action _onNoInternet;

    public LoginHttpErrorHandler(Action onNoInternet)
    {
        _onNoInternet = onNoInternet;
    }

    public HttpResponseData LastErrorReponseData { get; set; }

    public Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> response)
    {
        if (response != null)
        {
            if (response.Data?.Exception?.IsNoInternetException() == true)
            {
                _onNoInternet();
            }
        }
        return Task.FromResult<TResult>(default(TResult));
    }
}
