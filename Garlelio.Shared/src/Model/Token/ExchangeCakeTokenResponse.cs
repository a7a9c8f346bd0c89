/*
 * Carries the cakeExchangeToken string returned by an exchange call.
 */
namespace Garlelio.Shared.Model.Token
{
    public class ExchangeCakeTokenResponse
    {
        public string cakeExchangeToken { get; set; }
    }
}
