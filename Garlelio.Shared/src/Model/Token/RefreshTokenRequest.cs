/*
 * Carries a single refresh token string.
 */
namespace Garlelio.Shared.Model.Token
{
    public class RefreshTokenRequest
    {
        public string refreshToken { get; set; }
    }
}
