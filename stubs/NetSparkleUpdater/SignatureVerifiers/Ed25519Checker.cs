// Stand-in for NetSparkleUpdater.SignatureVerifiers.Ed25519Checker (not served here): checks
// Ed25519 signatures with BouncyCastle against the public key given as base64 text or in a file.
// No key is made or shipped: without one every download stays unverified.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace NetSparkleUpdater.SignatureVerifiers;

public class Ed25519Checker : ISignatureVerifier
{
    private readonly string _publicKey;

    /// <summary>
    /// publicKey is the base64 key; when it is empty, publicKeyFile (relative to the app folder)
    /// holds the base64 key. The updater asks this checker about downloads only, which is what
    /// SecurityMode.OnlyVerifySoftwareDownloads, the one mode, means.
    /// </summary>
    public Ed25519Checker(SecurityMode mode, string publicKey = null, string publicKeyFile = null)
    {
        if (string.IsNullOrWhiteSpace(publicKey) && !string.IsNullOrWhiteSpace(publicKeyFile))
        {
            var path = Path.Combine(AppContext.BaseDirectory, publicKeyFile);
            if (File.Exists(path))
            {
                publicKey = File.ReadAllText(path);
            }
        }

        _publicKey = string.IsNullOrWhiteSpace(publicKey) ? null : publicKey.Trim();
    }

    public bool VerifySignature(string signature, byte[] dataToVerify)
    {
        if (_publicKey == null || string.IsNullOrWhiteSpace(signature) || dataToVerify == null)
        {
            return false;
        }

        try
        {
            var verifier = new Ed25519Signer();
            verifier.Init(false, new Ed25519PublicKeyParameters(Convert.FromBase64String(_publicKey), 0));
            verifier.BlockUpdate(dataToVerify, 0, dataToVerify.Length);
            return verifier.VerifySignature(Convert.FromBase64String(signature.Trim()));
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            // A malformed key or signature verifies nothing.
            return false;
        }
    }
}
