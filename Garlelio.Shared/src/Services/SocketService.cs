/*
 * Keeps at most one live GarlelioSocket, rebuilds it from the data and handler given at the last
 * start, and reconnects with backoff after disconnects that come from the web side. A static
 * semaphore serializes creating and disposing the socket. StartSocketAsync stores its inputs and
 * resets reconnect state before calling InitializeInternalAsync. Disconnect events start
 * TryReconnectSocketAsync unless five rapid disconnects have occurred in a row. SocketChanged
 * reports each new socket, or null after disposal, and SocketReconnected fires after a retry
 * succeeds.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;
using Garlelio.Shared.Services.Interfaces;
using Garlelio.Shared.WebSockets;
using System.Net.WebSockets;

namespace Garlelio.Shared.Services;

public class SocketService : ISocketService
{
    private const int MAX_RECONNECT_ATTEMPTS = 5;
    /// <summary>
    /// Being static, this lock is shared by every SocketService instance, not just this one.
    /// </summary>
    private static readonly SemaphoreSlim _initSemaphore = new(1, 1);

    private GarlelioSocket? _currentSocket;
    private GarlelioSocketData? _lastSocketData;
    private Func<string, Task>? _lastHandler;
    private bool _isReconnecting;

    public event Action<GarlelioSocket?>? SocketChanged;
    public event Action? SocketReconnected;

    public GarlelioSocket? CurrentSocket => _currentSocket;

    /// <summary>
    /// Socket creation and waiting are held in delegates so code in the same assembly can replace
    /// them.
    /// </summary>
    internal Func<GarlelioSocketData, Func<string, Task>, GarlelioSocket> SocketFactory { get; set; } =
        (data, handler) => new GarlelioSocket(data, handler);

    internal Func<TimeSpan, Task> DelayTask { get; set; } = Task.Delay;
    private DateTime _lastConnectTime = DateTime.MinValue;
    /// <summary>
    /// Counts disconnects arriving less than 10 seconds after the last successful connect; at five,
    /// reconnection stops.
    /// </summary>
    private int _consecutiveRapidDisconnects;

    public async Task DisposeSocketAsync()
    {
        await _initSemaphore.WaitAsync();
        try
        {
            if (_currentSocket is null)
                return;

            // Unsubscribing before disposal keeps the disposal's own disconnect event from
            // starting a reconnect.
            _currentSocket.SocketDisconnected -= CurrentSocket_SocketDisconnected;

            await _currentSocket.DisposeAsync().ConfigureAwait(false);
            _currentSocket = null;
            // Clearing the stored data makes any later reconnect attempt return false instead of
            // recreating the socket.
            _lastSocketData = null;
            _lastHandler = null;
            SocketChanged?.Invoke(null);
        }
        finally
        {
            _initSemaphore.ReleaseSafe();
        }
    }

    public async Task StartSocketAsync(GarlelioSocketData socketData, Func<string, Task> handleResponseAsync)
    {
        _lastSocketData = socketData;
        _lastHandler = handleResponseAsync;
        // A fresh start clears the rapid-disconnect history so earlier failures do not block
        // reconnection.
        _isReconnecting = false;
        _consecutiveRapidDisconnects = 0;
        _lastConnectTime = DateTime.MinValue;

        await InitializeInternalAsync();
    }

    private void CurrentSocket_SocketDisconnected(SocketDisconnectSource disconnectSource)
    {
        // Disconnects from any other source are treated as deliberate and never reconnect.
        if (disconnectSource != SocketDisconnectSource.Web)
            return;

        // The initial MinValue makes the gap huge, so the first disconnect resets the counter
        // instead of counting.
        if (DateTime.UtcNow - _lastConnectTime < TimeSpan.FromSeconds(10))
        {
            _consecutiveRapidDisconnects++;
        }
        else
        {
            _consecutiveRapidDisconnects = 0;
        }

        if (_consecutiveRapidDisconnects >= MAX_RECONNECT_ATTEMPTS)
        {
            GarlelioLogger.AddWarning($"Socket disconnected too quickly {_consecutiveRapidDisconnects} times in a row. Stopping reconnection attempts to prevent infinite loop.");
            return;
        }

        // Fire-and-forget keeps the event handler from waiting on the retry loop.
        _ = TryReconnectSocketAsync();
    }

    private async Task<bool> InitializeInternalAsync()
    {
        await _initSemaphore.WaitAsync();
        try
        {
            if (_currentSocket is not null)
            {
                _currentSocket.SocketDisconnected -= CurrentSocket_SocketDisconnected;
                await _currentSocket.DisposeAsync().ConfigureAwait(false);
                _currentSocket = null;
            }

            // Nothing to rebuild from, for example after DisposeSocketAsync.
            if (_lastSocketData is null || _lastHandler is null)
                return false;

            _currentSocket = SocketFactory(_lastSocketData, _lastHandler);

            _currentSocket.SocketDisconnected += CurrentSocket_SocketDisconnected;

            await _currentSocket.StartAsync().ConfigureAwait(false);
            // Recorded only after StartAsync succeeds, so the rapid-disconnect timer measures from
            // a live connection.
            _lastConnectTime = DateTime.UtcNow;

            SocketChanged?.Invoke(_currentSocket);

            return true;
        }
        catch
        {
            // A failed start outside the retry loop launches one in the background; inside the
            // loop, returning false lets the loop retry.
            if (!_isReconnecting)
            {
                _ = Task.Run(TryReconnectSocketAsync);
            }
            return false;
        }
        finally
        {
            _initSemaphore.ReleaseSafe();
        }
    }

    private async Task TryReconnectSocketAsync()
    {
        // Only one retry loop runs at a time; a second caller returns immediately.
        if (_isReconnecting)
        {
            return;
        }

        _isReconnecting = true;
        int reconnectAttempts = 0;

        while (reconnectAttempts < MAX_RECONNECT_ATTEMPTS)
        {
            reconnectAttempts++;
            // The wait doubles per attempt and is capped at 30 seconds: 2, 4, 8, 16, then 30
            // instead of 32.
            int delaySeconds = Math.Min(30, (int)Math.Pow(2, reconnectAttempts));
            GarlelioLogger.AddInfo($"Socket reconnecting attempt {reconnectAttempts} reconnecting in {delaySeconds}s...");

            await DelayTask(TimeSpan.FromSeconds(delaySeconds)).ConfigureAwait(false);

            try
            {
                if (await InitializeInternalAsync().ConfigureAwait(false))
                {
                    GarlelioLogger.AddInfo($"Socket reconnecting attempt {reconnectAttempts} succeeded!");
                    SocketReconnected?.Invoke();
                    break;
                }
            }
            catch
            {
                GarlelioLogger.AddInfo($"Socket reconnecting attempt {reconnectAttempts} failed.");
            }
        }

        // Cleared after success or after the fifth failure, so a later disconnect can start a new
        // loop.
        _isReconnecting = false;
    }
}
