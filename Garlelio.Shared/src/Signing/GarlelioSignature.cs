namespace Garlelio.Shared.Signing;

/// <summary>
/// Sent with a time-entry request as the "signature" and "request-id" headers.
/// </summary>
public class GarlelioSignature
{
    public GarlelioSignature(string signature, string requestId)
    {
        Signature = signature;
        RequestId = requestId;
    }

    public string Signature { get; }
    public string RequestId { get; }
}
