using System.Net.WebSockets;
using System.Text;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Logger;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.WebSockets;

/// <summary>
/// The live-update socket: connects to the boot's socket URL with the user's token, and hands each
/// text message to the callback as it is. A close from the server raises SocketDisconnected(Web).
/// </summary>
public class GarlelioSocket : IAsyncDisposable
{
    private readonly GarlelioSocketData _data;
    private readonly Func<string, Task> _handleResponseAsync;
    private readonly ClientWebSocket _webSocket = new();
    private readonly CancellationTokenSource _cts = new();
    private Task _receiveTask;

    public GarlelioSocket(GarlelioSocketData data, Func<string, Task> handleResponseAsync)
    {
        _data = data;
        _handleResponseAsync = handleResponseAsync;
        ConnectionId = Guid.NewGuid().ToString("N");
    }

    public event Action<SocketDisconnectSource> SocketDisconnected;

    public string ConnectionId { get; }
    public string Token => _data?.Token;

    public async Task StartAsync()
    {
        var url = _data.BootData.SocketUrl;
        if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            url = "ws" + url.Substring(4);

        var query = $"token={Uri.EscapeDataString(_data.Token ?? string.Empty)}&app={Uri.EscapeDataString(_data.SocketAppName ?? string.Empty)}" +
                    $"&client={Uri.EscapeDataString(_data.SocketClientId ?? string.Empty)}&connectionId={ConnectionId}";
        var uri = new Uri(url + (url.Contains('?') ? "&" : "?") + query);

        _webSocket.Options.SetRequestHeader("X-Auth-Token", _data.Token);
        await _webSocket.ConnectAsync(uri, _cts.Token).ConfigureAwait(false);
        _receiveTask = Task.Run(ReceiveLoopAsync);
    }

    private async Task ReceiveLoopAsync()
    {
        var buffer = new byte[8192];
        var message = new StringBuilder();
        try
        {
            while (_webSocket.State == WebSocketState.Open)
            {
                var result = await _webSocket.ReceiveAsync(buffer, _cts.Token).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                    break;
                }

                message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (!result.EndOfMessage || result.MessageType != WebSocketMessageType.Text)
                    continue;

                var text = message.ToString();
                message.Clear();
                try
                {
                    await _handleResponseAsync(text).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    GarlelioLogger.AddError(ex, $"Socket message handling failed: {text}");
                }
            }
        }
        catch (Exception) when (_cts.IsCancellationRequested)
        {
            return;
        }
        catch (Exception ex)
        {
            GarlelioLogger.AddWarning($"Socket receive failed: {ex.Message}");
        }

        if (!_cts.IsCancellationRequested)
            SocketDisconnected?.Invoke(SocketDisconnectSource.Web);
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        try
        {
            if (_webSocket.State == WebSocketState.Open)
            {
                using var closeCts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, closeCts.Token).ConfigureAwait(false);
            }
        }
        catch (Exception)
        {
        }

        if (_receiveTask != null)
            await Task.WhenAny(_receiveTask, Task.Delay(2000)).ConfigureAwait(false);

        _webSocket.Dispose();
        SocketDisconnected?.Invoke(SocketDisconnectSource.Windows_app);
    }
}
