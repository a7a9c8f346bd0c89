using System.Threading;
using System.Threading.Tasks;

namespace Garlelio.Shared.Services.Interfaces;

/// <summary>
/// Network contract that checks connectivity with retries and exposes a token tied to connection
/// loss. It offers calls to raise loss and restore notices, a local access check and a network type
/// label.
/// </summary>
public interface INetworkService
{
    #region Fields

    CancellationToken ConnectionLostToken { get; }

    #endregion

    #region Methods

    Task<bool> IsConnectedAsync(
        int maxRetries = 2,
        int delayBetweenRetriesMiliseconds = 800,
        CancellationToken delayCt = default
        );
    void NotifyConnectionLost();
    void NotifyConnectionRestored();
    bool IsInternetAccessAvailableLocally();
    string GetNetworkType();

    #endregion
}
