/*
 * Contract that handles a failed HttpResponse asynchronously and keeps the last error data in a
 * settable property.
 */
using Garlelio.Shared.Model;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IHttpErrorHandler
   {
      HttpResponseData LastErrorReponseData { get; set; }
      Task<TResult> HandleErrorResponseAsync<TResult>(HttpResponse<TResult> response);
   }
}
