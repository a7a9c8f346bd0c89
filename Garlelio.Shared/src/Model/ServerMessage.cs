/*
 * Holds the message text and numeric code parsed from a server reply.
 */
namespace Garlelio.Shared.Model
{
    public class ServerMessage
    {
        public string message { get; set; }
        public int code { get; set; }
    }
}
