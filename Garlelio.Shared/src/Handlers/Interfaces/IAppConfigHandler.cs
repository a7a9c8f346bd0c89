/*
 * Contract for saving and reading configuration values and for building the base API URLs and
 * endpoint URLs from BootData.
 */
using Garlelio.Shared.Model;
using System.Collections.Specialized;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IAppConfigHandler
   {
      void SaveConfiguration(NameValueCollection nameValueCollection);
      /// <summary>
      /// defaultValue is optional and is null when the caller omits it.
      /// </summary>
      string GetConfiguration(string key, string defaultValue = null);

      string GetApiEndpoint(BootData boot, string endpointKey);
      string GetBaseApiUrl(BootData boot);
      string GetBaseCakeAccountApiUrl(BootData boot);
   }
}
