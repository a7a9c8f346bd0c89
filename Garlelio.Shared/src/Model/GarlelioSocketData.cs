/*
 * Read-only bundle of what a socket connection is given: user email, token, app name, client id
 * and boot data. All five values are set once by the constructor.
 */
namespace Garlelio.Shared.Model
{
    public class GarlelioSocketData
    {
        public GarlelioSocketData(string userEmail, string token, string socketAppName, string socketClientId, BootData bootData)
        {
            UserEmail = userEmail;
            Token = token;
            SocketAppName = socketAppName;
            SocketClientId = socketClientId;
            BootData = bootData;
        }

        public string UserEmail { get; private set; }
        public string Token { get; private set; }
        public string SocketAppName { get; private set; }
        public string SocketClientId { get; private set; }
        public BootData BootData { get; private set; }
    }
}
