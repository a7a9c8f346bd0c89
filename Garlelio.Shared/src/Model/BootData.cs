/*
 * Holds the server addresses and settings received at startup and derives the API and websocket
 * URLs from them. ApiUrl and SocketUrl are computed on first read and cached in their backing
 * fields, so later changes to endpoint or synchronization do not alter an already cached value. An
 * explicit set replaces the cache. Relative paths starting with '/' are prefixed with the Frontend
 * address.
 */
using System;
using Garlelio.Shared.JsonConverters;
using System.Collections.Generic;
using Garlelio.Shared.Logger;
using System.Text.Json;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class BootData
    {
        private string _apiUrl;
        private string _socketUrl;

        public string ApiUrl
        {
            get
            {
                // The value is computed only while the field is null; GetApiUrl returns null for a
                // null endpoint, so in that case the lookup repeats on every read.
                _apiUrl ??= GetApiUrl();
                return _apiUrl;
            }
            set => _apiUrl = value;
        }

        public string cakeAccountApiEndpoint { get; set; }
        public string cakeAccountWebUrl { get; set; }
        public string endpoint { get; set; }
        public string Frontend => !(frontendUrl?.Contains("https://") ?? false)
            ? "https://" + frontendUrl
            : frontendUrl;
        public string frontendBaseUrl { get; set; }
        public string frontendUrl { get; set; }
        public string screenShotsEndpoint { get; set; }
        [JsonCustom]
        public bool selfHosted { get; set; }

        public string SocketUrl
        {
            get
            {
                _socketUrl ??= GetSocketUrl();
                return _socketUrl;
            }
            set => _socketUrl = value;
        }

        public Synchronization synchronization { get; set; }
        public string targetDatacenter { get; set; }
        public string version { get; set; }
        public string writeEndpoint { get; set; }
        public Dictionary<string, DataCenter> datacenters { get; set; }

        private string GetApiUrl()
        {
            // A null or empty endpoint is returned unchanged.
            if (string.IsNullOrEmpty(endpoint))
            {
                return endpoint;
            }
            // For example, "/api" becomes Frontend + "/api", while an absolute endpoint is used as
            // it is.
            return endpoint.StartsWith('/') 
                ? Frontend + endpoint 
                : endpoint;
        }

        private string GetSocketUrl()
        {
            try
            {
                // The Windows app websocket endpoint is preferred; when it is empty, the code
                // falls back to the general websockets endpoint and logs a warning.
                string url = synchronization?.websockets?.apps?.windows?.endpoint;
                if (string.IsNullOrEmpty(url)) {
                    url = synchronization?.websockets?.endpoint;
                    GarlelioLogger.AddWarning($"GetSocketUrl - websockets.apps.windows.endpoint was null, picking up synchronization.websockets.endpoint = {url}");
                }
                // When neither endpoint is set, the result is an empty string rather than null, so
                // the cached field is filled and not recomputed.
                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }
                return url.StartsWith('/') 
                    ? Frontend + url 
                    : url;
            }
            catch (Exception)
            {
                // Any exception during lookup or logging yields an empty URL instead of
                // propagating.
                return string.Empty;
            }
        }
    }
}
