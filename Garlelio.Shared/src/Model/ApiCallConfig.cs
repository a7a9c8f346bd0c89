using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Http.Base;
using Garlelio.Shared.Signing;

namespace Garlelio.Shared.Model;

/// <summary>
/// Immutable bundle of credentials, subdomain, signing, error handling and retry settings. A caller
/// builds it once and turns it into per-request HttpWrapperData.
/// </summary>
public class ApiCallConfig
{
    public ApiCallConfig(
        string accessToken,
        string subdomain,
        IHttpErrorHandler httpErrorHandler = null,
        string connectionId = null,
        GarlelioSignature signature = null,
        bool obtainNewTokenIfCurrentIsInvalid = true,
        RetryData internetConnectionCheckRetryData = null,
        RetryData retryData = null)
    {
        AccessToken = accessToken;
        Subdomain = subdomain;
        ConnectionId = connectionId;
        Signature = signature;
        HttpErrorHandler = httpErrorHandler;
        ObtainNewTokenIfCurrentIsInvalid = obtainNewTokenIfCurrentIsInvalid;
        // Null retry arguments get the defaults RetryData(1, 500) and RetryData(2, 1500), so both
        // retry properties are never null after construction.
        RetryData = retryData ?? new RetryData(1, 500);
        InternetConnectionCheckRetryData = internetConnectionCheckRetryData ?? new RetryData(2, 1500);
    }

    public string AccessToken { get; private set; }
    public string Subdomain { get; private set; }
    public string ConnectionId { get; private set; }
    public GarlelioSignature Signature { get; private set; }
    public IHttpErrorHandler HttpErrorHandler { get; private set; }
    public bool ObtainNewTokenIfCurrentIsInvalid { get; private set; }
    public RetryData RetryData { get; private set; }
    public RetryData InternetConnectionCheckRetryData { get; private set; }

    /// <summary>
    /// Builds a new HttpWrapperData on each call from the given url and optional body, plus all the
    /// stored settings in the order that constructor expects.
    /// </summary>
    public HttpWrapperData ToHttpWrapperData(string url, object requestContent = null)
    {
        return new HttpWrapperData(url, AccessToken, Subdomain, ConnectionId, requestContent, Signature, ObtainNewTokenIfCurrentIsInvalid, RetryData, InternetConnectionCheckRetryData);
    }
}
