/*
 * Contract for async redirects: to the Cake target by feature with organization and workspace ids,
 * or to Garlelio by URL or URL key. Each redirect takes an AuthToken and BootData, and subdomain
 * is optional.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;
using System.Threading.Tasks;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IRedirectionHandler
   {
      Task RedirectToCakeAsync(string feature, string organizationId, string workspaceId, AuthToken authToken, BootData boot, string subdomain = null);
      Task RedirectToGarlelioAsync(string url, AuthToken authToken, BootData boot, string subdomain = null);
      Task RedirectToGarlelioUrlKeyAsync(string urlKey, AuthToken authToken, BootData boot, string subdomain = null);
   }
}
