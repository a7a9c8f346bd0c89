/*
 * Carries a cakeExchangeToken together with the local auth token and refresh token.
 */
namespace Garlelio.Shared.Model.Token
{
    public class ExchangeNativeLoginRequest
    {
        public string cakeExchangeToken { get; set; }
        public string localAuthToken { get; set; }
        public string localRefreshToken { get; set; }
    }
}
