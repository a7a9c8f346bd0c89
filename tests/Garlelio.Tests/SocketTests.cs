using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Garlelio.Shared.Model;
using Garlelio.Shared.Services;
using Garlelio.Shared.WebSockets;

namespace Garlelio.Tests;

public class SocketTests
{
    [Fact]
    public async Task LiveUpdates_ReachTheHandler_WithTheTokenAndConnectionId()
    {
        // Binding port 0 lets the OS choose a free port. The probe is released so HttpListener can
        // bind that port.
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/ws/");
        listener.Start();
        // The server echoes the token and connectionId query values it received. The test
        // therefore checks exactly what the client put in the URL.
        var server = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var query = context.Request.QueryString;
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var message = Encoding.UTF8.GetBytes($"{SocketMessages.ENTRY_STARTED}|{query["token"]}|{query["connectionId"]}");
            await socket.SendAsync(message, WebSocketMessageType.Text, true, CancellationToken.None);
            await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        });

        // TrySetResult keeps a second message from throwing, and only the first one is kept.
        var received = new TaskCompletionSource<string>();
        var socketService = new SocketService();
        var boot = new BootData { SocketUrl = $"http://127.0.0.1:{port}/ws/" };
        await socketService.StartSocketAsync(new GarlelioSocketData("user@example.test", "jwt", "desktop-windows", "client", boot),
            message => { received.TrySetResult(message); return Task.CompletedTask; });

        // WaitAsync fails the test after 10 seconds instead of waiting forever for a message.
        var text = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal($"{SocketMessages.ENTRY_STARTED}|jwt|{socketService.CurrentSocket.ConnectionId}", text);
        await server;
        await socketService.DisposeSocketAsync();
        // Disposing the socket clears CurrentSocket.
        Assert.Null(socketService.CurrentSocket);
    }

    private static int FreePort()
    {
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }
}
