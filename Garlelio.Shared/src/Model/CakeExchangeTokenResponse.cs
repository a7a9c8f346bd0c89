/*
 * Response body carrying a single token string from a token exchange.
 */
namespace Garlelio.Shared.Model
{
    public class CakeExchangeTokenResponse
    {
        public string token { get; set; }
    }
}
