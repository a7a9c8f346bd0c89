namespace Garlelio.Shared.Http.Base;

using Garlelio.Shared.Model;
using Garlelio.Shared.Signing;
using System;

/// <summary>
/// Request data for HTTP wrappers
/// </summary>
public class HttpWrapperData
{
  /// <summary>
  /// Default timeout for API operations
  /// Can be overridden per request if needed
  /// </summary>
  public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

  public HttpWrapperData(string apiUrl, string accessToken, string subdomain, string? connectionId = null, object? requestContent = null, GarlelioSignature? signature = null, bool obtainNewTokenIfCurrentIsInvalid = true, RetryData? retryData = null, RetryData? internetConnectionCheckRetryData = null)
  {
    ApiUrl = apiUrl;
    AccessToken = accessToken;
    RequestContent = requestContent;
    Subdomain = subdomain;
    ConnectionId = connectionId;
    Signature = signature;
    ObtainNewTokenIfCurrentIsInvalid = obtainNewTokenIfCurrentIsInvalid;
    // Requests wait for the semaphore and log failures unless the caller turns these off after
    // construction.
    WaitForSemaphore = true;
    LogIfFailed = true;
    // Without an explicit value each request gets its own RetryData of 1 and 500 ms, so changing
    // one request never touches another.
    RetryData = retryData ?? new RetryData(1, 500);
    // The connection check falls back to 3 attempts 2500 ms apart, about 7.5 seconds of waiting
    // between attempts.
    InternetConnectionCheckRetryData = internetConnectionCheckRetryData ?? new RetryData(3, 2500);
  }

  public string ApiUrl { get; private set; }

  public string AccessToken { get; private set; }

  public object? RequestContent { get; private set; }

  public string Subdomain { get; private set; }

  public string? ConnectionId { get; private set; }

  public GarlelioSignature? Signature { get; private set; }

  public bool ObtainNewTokenIfCurrentIsInvalid { get; private set; }

  /// <summary>
  /// Unlike the constructor values, this and the settings below stay writable so callers can adjust
  /// a request after building it.
  /// </summary>
  public string? MethodName { get; set; }

  public bool WaitForSemaphore { get; set; }

  /// <summary>
  /// Timeout for this request. If null, uses DefaultTimeout.
  /// </summary>
  public TimeSpan? Timeout { get; set; }

  /// <summary>
  /// Gets the effective timeout - either this request's timeout or the default.
  /// </summary>
  public TimeSpan EffectiveTimeout => this.Timeout ?? DefaultTimeout;

  public bool LogIfFailed { get; set; }

  /// <summary>
  /// This setting controls HTTP request retry attempts.
  /// If no value is provided, it will use defaults (value 1 and 500ms delay between attempts).
  /// </summary>
  public RetryData RetryData { get; private set; }

  /// <summary>
  /// This setting controls retry attempts to check whether the Internet connection can be restored in certain scenarios (not for all requests).
  /// If no value is provided, it will use defaults (value 3 and 2500ms delay between attempts).
  /// </summary>
  public RetryData InternetConnectionCheckRetryData { get; private set; }
}
