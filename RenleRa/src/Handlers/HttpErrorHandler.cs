/*
 * Reacts to a failed HTTP response: a 401 Unauthorized status ends the current process, and every
 * call that returns completes with the default value of the expected result type.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;
using System.Net;

namespace RenleRa.Handlers
{
    public class HttpErrorHandler : IHttpErrorHandler
    {
        public HttpResponseData LastErrorReponseData { get; set; }
        public Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> response)
        {
            if (response.Data.StatusCode == HttpStatusCode.Unauthorized)
            {
                ProcessUtil.KillCurrentProcess();
            }

            return Task.FromResult(default(TResult));
        }
    }
}
