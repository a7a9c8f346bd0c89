// Stand-in for NetSparkleUpdater.Interfaces.ISignatureVerifier (not served here): checks a download against its signature.
namespace NetSparkleUpdater.Interfaces;

public interface ISignatureVerifier
{
    /// <summary>
    /// True only when the base64 signature is valid for the data; a missing key or signature
    /// leaves the data unverified, which is false.
    /// </summary>
    bool VerifySignature(string signature, byte[] dataToVerify);
}
