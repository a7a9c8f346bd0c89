/*
 * Holds the settings of one API call and converts them into HttpWrapperData for a given url and
 * body. Most values are fixed in the constructor, but AccessToken, WaitForSemaphore and Timeout
 * stay settable. ToHttpWrapperData reads all of them at call time, so any change made before the
 * call is carried over.
 */
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.Signing;
using System;

namespace Garlelio.Shared.Model.Config
{
    public class ApiCallConfig
    {
        public ApiCallConfig(string accessToken, string subdomain,
            Handlers.Interfaces.IHttpErrorHandler httpErrorHandler = null, string connectionId = null,
            GarlelioSignature signature = null, bool obtainNewTokenIfCurrentIsInvalid = true, RetryData internetConnectionCheckRetryData = null, RetryData retryData = null)
        {
            AccessToken = accessToken;
            Subdomain = subdomain;
            ConnectionId = connectionId;
            Signature = signature;
            // Not a constructor parameter, so every new config waits for the semaphore until this
            // property is changed.
            WaitForSemaphore = true;
            HttpErrorHandler = httpErrorHandler;
            ObtainNewTokenIfCurrentIsInvalid = obtainNewTokenIfCurrentIsInvalid;
            // Null retry arguments are replaced by new RetryData objects, so neither retry
            // property is null after construction.
            RetryData = retryData ?? new RetryData(1, 500);
            InternetConnectionCheckRetryData = internetConnectionCheckRetryData ?? new RetryData(3, 2500);
        }

        public string AccessToken { get; set; }
        public string Subdomain { get; private set; }
        public string ConnectionId { get; private set; }
        public GarlelioSignature Signature { get; private set; }
        public bool WaitForSemaphore { get; set; }
        /// <summary>
        /// Null unless set after construction, and passed to HttpWrapperData as is.
        /// </summary>
        public TimeSpan? Timeout { get; set; }
        public Handlers.Interfaces.IHttpErrorHandler HttpErrorHandler { get; private set; }
        public bool ObtainNewTokenIfCurrentIsInvalid { get; private set; }

        public RetryData RetryData { get; private set; }
        public RetryData InternetConnectionCheckRetryData { get; private set; }

        public HttpWrapperData ToHttpWrapperData(string url, object requestContent = null)
        {
            return new HttpWrapperData(url, AccessToken, Subdomain, ConnectionId, requestContent, Signature, ObtainNewTokenIfCurrentIsInvalid, RetryData, InternetConnectionCheckRetryData)
            {
                WaitForSemaphore = WaitForSemaphore,
                Timeout = Timeout
            };
        }
    }
}
