using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Signing;

/// <summary>
/// Signs a request: the SHA-256 of its request id and its payload.
/// </summary>
public static class SignatureGenerator
{
    /// <summary>
    /// A time-entry request gets a new request id and is signed over its JSON.
    /// </summary>
    public static GarlelioSignature GetSignature(TimeEntryRequest request)
    {
        var requestId = Guid.NewGuid().ToString("N");

        return new GarlelioSignature(Sign(requestId, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(request))), requestId);
    }

    /// <summary>
    /// Lower-case hex of the SHA-256 of the request id's UTF-8 bytes followed by the payload.
    /// </summary>
    public static string Sign(string requestId, byte[] payload)
    {
        return Convert.ToHexString(SHA256.HashData([.. Encoding.UTF8.GetBytes(requestId), .. payload])).ToLowerInvariant();
    }
}
