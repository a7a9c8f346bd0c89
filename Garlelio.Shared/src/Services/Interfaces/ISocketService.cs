/*
 * Socket lifecycle contract that starts a socket from connection data, hands each incoming string
 * to an async callback, disposes the socket, and raises events when it changes or reconnects.
 */
using System;
using System.Threading.Tasks;
using Garlelio.Shared.Model;
using Garlelio.Shared.WebSockets;

namespace Garlelio.Shared.Services.Interfaces;

public interface ISocketService
{
    #region Fields

    /// <summary>
    /// Carries the new socket instance, which CurrentSocket also exposes.
    /// </summary>
    event Action<GarlelioSocket> SocketChanged;
    event Action SocketReconnected;

    GarlelioSocket CurrentSocket { get; }

    #endregion

    #region Methods

    /// <summary>
    /// The callback receives each message as a string and returns a Task, so message handling can
    /// await.
    /// </summary>
    Task StartSocketAsync(GarlelioSocketData socketData, Func<string, Task> handleResponseAsync);
    Task DisposeSocketAsync();

    #endregion
}
