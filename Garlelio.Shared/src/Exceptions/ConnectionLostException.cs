/*
 * An HttpRequestException with a fixed lost-connection message that wraps the underlying
 * exception, so existing HttpRequestException handlers still catch it.
 */
using System;
using System.Net.Http;

namespace Garlelio.Shared.Exceptions
{
    public class ConnectionLostException : HttpRequestException
    {
        public ConnectionLostException(Exception innerException)
            : base("The internet connection was lost.", innerException)
        {
        }
    }
}
