/*
 * Source of a socket disconnect: Windows_app or Web; Windows_app is 0.
 */
namespace Garlelio.Shared.Enums;

public enum SocketDisconnectSource
{
    Windows_app,
    Web
}
