/*
 * Fills an outgoing request's headers with the app identity, user agent and language, plus the
 * token, subdomain, connection id and request signature when they are supplied.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Signing;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;

namespace Garlelio.Net.Extensions;

public static class HttpRequestHeadersExtensions
{
    public static void AddHttpRequestHeaders(this HttpRequestHeaders headers, string? accessToken = null, string? subdomain = null, string? connectionId = null, GarlelioSignature? signature = null)
    {
        // Clearing first drops whatever the collection already held, so repeated calls replace
        // headers rather than duplicate them.
        headers.Clear();
        headers.Add("App-Name", "desktop-windows");
        headers.Add("App-Version", ApplicationConstants.AppVersion);
        headers.Add("User-Agent", GetUserAgentString());

        if (!string.IsNullOrWhiteSpace(AppCulture.CurrentCulture?.TwoLetterISOLanguageName))
        {
            headers.Add("Accept-Language", AppCulture.CurrentCulture?.TwoLetterISOLanguageName!);
        }

        // Null, empty or whitespace-only values are left out entirely.
        if (!string.IsNullOrWhiteSpace(accessToken))
        {
            headers.Add("X-Auth-Token", accessToken);
        }

        if (!string.IsNullOrWhiteSpace(subdomain))
        {
            headers.Add("sub-domain-name", subdomain);
        }

        if (!string.IsNullOrWhiteSpace(connectionId))
        {
            headers.Add("socket-connection-Id", connectionId);
        }

        // A signature always adds both its signature value and its request id.
        if (signature != null)
        {
            headers.Add("signature", signature.Signature);
            headers.Add("request-id", signature.RequestId);
        }
    }

    private static string GetUserAgentString()
    {
        var appVersion = ApplicationConstants.AppVersion;
        var deviceModel = DeviceInfoUtils.DeviceModel?.Replace(' ', '_');
        var osDescription = RuntimeInformation.OSDescription?.Trim()?.Replace(' ', '_');

        // Spaces become underscores so each value is one word; for example, a model "My Device"
        // appears as My_Device. A null model leaves nothing before the semicolon.
        return $"desktop-windows/{appVersion} " +
               $"({deviceModel}; {osDescription})";
    }
}
