/*
 * Reads configuration key/value rows through the repository and replaces them as a whole, and
 * builds API addresses that prefer values carried in the boot data over stored ones. Each lookup
 * goes straight to the repository. SaveConfiguration swaps the entire stored set inside one
 * unit-of-work transaction.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Repositories.Base;
using Garlelio.Shared.Repositories.EFRepositories;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Garlelio.Shared.Handlers
{
    public class AppConfigHandler : IAppConfigHandler
    {
        private IAppConfigRepositoryEF _appConfigRepository;
        private IUnitOfWork _unitOfWork;

        public AppConfigHandler(IAppConfigRepositoryEF appConfigRepository, IUnitOfWork unitOfWork)
        {
            _appConfigRepository = appConfigRepository;
            _unitOfWork = unitOfWork;
        }

        public string GetApiEndpoint(BootData boot, string endpointKey)
        {
            // If the key has no stored row, GetConfiguration yields null. String concatenation
            // treats that null as empty, so the result is then just the base URL.
            var apiEndpoint = GetConfiguration(endpointKey);
            return GetBaseApiUrl(boot) + apiEndpoint;
        }

        public string GetBaseApiUrl(BootData boot)
        {
            // A null boot or an empty ApiUrl falls back to the stored "baseURL" row, which may
            // itself be absent and give null.
            return !string.IsNullOrEmpty(boot?.ApiUrl) ? boot.ApiUrl : GetConfiguration("baseURL");
        }

        public string GetBaseCakeAccountApiUrl(BootData boot)
        {
            return !string.IsNullOrEmpty(boot?.cakeAccountApiEndpoint) ? boot.cakeAccountApiEndpoint : GetConfiguration("baseCakeApiURL");
        }

        public string GetConfiguration(string key, string defaultValue = null)
        {
            var result = _appConfigRepository.GetFirst(x => x.Key == key);

            if (result == null)
                return defaultValue;

            return result.Value;
        }

        public void SaveConfiguration(NameValueCollection nameValueCollection)
        {
            _unitOfWork.ExecuteInTransaction(context =>
            {
                // Every existing row is removed before the new ones are added, so keys missing
                // from the collection disappear. Both steps share the same transaction context.
                _appConfigRepository.DeleteAll(context);

                var list = new List<AppConfigKeyValue>();

                foreach (string key in nameValueCollection.AllKeys)
                {
                    list.Add(new AppConfigKeyValue { Key = key, Value = nameValueCollection[key] });
                }

                _appConfigRepository.Add(list, context);
            });
        }
    }
}
