/*
 * Contract for the app's HTTP calls. There are two styles. The url-string overloads return a bare
 * deserialized value or the raw HttpResponseMessage. The HttpWrapperData overloads wrap the result
 * in HttpResponse<T>, and delete, head, screenshot and analytics calls report only a bool.
 * TokenHandler is the one piece of state all calls share.
 */
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace Garlelio.Shared.Http.Base;

public interface IGarlelioHttpWrapper
{
    #region Fields

    /// <summary>
    /// Settable, so the token source can be swapped on a live wrapper without recreating it.
    /// </summary>
    ITokenHandler TokenHandler { get; set; }

    #endregion

    #region Methods

    Task<TResponse> GetAsync<TResponse>(string url);
    Task<HttpResponseMessage> PostAsync(string url, object postObject);
    Task<HttpResponse<bool>> DeleteAsync(HttpWrapperData data);
    Task<HttpResponse<bool>> DeleteWithPayloadAsync(HttpWrapperData data);
    /// <summary>
    /// The JSON options default to null. Callers that omit them leave the choice of serializer
    /// settings to the implementation.
    /// </summary>
    Task<HttpResponse<TResponse>> GetAsync<TResponse>(HttpWrapperData data, JsonSerializerOptions deserializeJsonOptions = null);
    Task<HttpResponse<TResponse>> PatchAsync<TRequest, TResponse>(HttpWrapperData data, JsonSerializerOptions serializeOptions = null, JsonSerializerOptions deserializeOptions = null);
    Task<HttpResponse<TResponse>> PostAsync<TRequest, TResponse>(HttpWrapperData data, JsonSerializerOptions serializeOptions = null, JsonSerializerOptions deserializeOptions = null);
    Task<HttpResponse<bool>> HeadAsync(HttpWrapperData data);
    Task<HttpResponse<TResponse>> PostTokenAsync<TRequest, TResponse>(HttpWrapperData data);
    Task<HttpResponse<bool>> DeleteTokenAsync<TRequest, TResponse>(HttpWrapperData data);
    Task<HttpResponse<TResponse>> PutAsync<TRequest, TResponse>(HttpWrapperData data, JsonSerializerOptions serializeJsonOptions = null, JsonSerializerOptions deserializeOptions = null);
    /// <summary>
    /// Unlike the other generic calls, this returns a plain string, and subdomain is optional.
    /// </summary>
    Task<string> PutAccountVerificationEmailAsync<TRequest, TResponse>(string apiUrl, string subdomain = null);
    Task<HttpResponse<bool>> PostScreenshotAsync(HttpWrapperData data);
    Task<HttpResponse<bool>> PostDataAnalyticsAsync(HttpWrapperData data);

    #endregion
}
