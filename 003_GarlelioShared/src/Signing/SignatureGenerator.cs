using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Signing;

/// <summary>
/// Signs a time-entry request: a new request id, and the SHA-256 of the id and the request's JSON.
/// </summary>
public static class SignatureGenerator
{
    public static GarlelioSignature GetSignature(TimeEntryRequest request)
    {
        var requestId = Guid.NewGuid().ToString("N");
        var payload = Encoding.UTF8.GetBytes(requestId + JsonSerializer.Serialize(request));

        return new GarlelioSignature(Convert.ToHexString(SHA256.HashData(payload)).ToLowerInvariant(), requestId);
    }
}
