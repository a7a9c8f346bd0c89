using System.Net.NetworkInformation;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Services.Interfaces;

namespace Garlelio.Shared.Services;

/// <summary>
/// INetworkService over InternetUtil.
/// </summary>
public class NetworkService : INetworkService
{
    private CancellationTokenSource _connectionLostCts = new();

    public CancellationToken ConnectionLostToken => _connectionLostCts.Token;

    public static void OpenUrl(string url) => InternetUtil.OpenUrl(url);

    public async Task<bool> IsConnectedAsync(int maxRetries = 2, int delayBetweenRetriesMiliseconds = 800, CancellationToken delayCt = default)
    {
        for (int i = 0; i < maxRetries; i++)
        {
            if (await InternetUtil.CheckIfInternetConnectionExistsAsync())
                return true;

            if (i < maxRetries - 1)
            {
                try
                {
                    await Task.Delay(delayBetweenRetriesMiliseconds, delayCt);
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
            }
        }

        return false;
    }

    public void NotifyConnectionLost() => _connectionLostCts.Cancel();

    public void NotifyConnectionRestored()
    {
        if (_connectionLostCts.IsCancellationRequested)
            Interlocked.Exchange(ref _connectionLostCts, new CancellationTokenSource()).Dispose();
    }

    public bool IsInternetAccessAvailableLocally() => NetworkInterface.GetIsNetworkAvailable();

    public string GetNetworkType() => InternetUtil.GetNetworkType();
}
