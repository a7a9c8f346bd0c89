/*
 * Serializable holder for an access token string and its refresh token, with a copy constructor
 * that copies both values.
 */
namespace Garlelio.Shared.Model
{
    [Serializable]
    public class AccessToken
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }

        public AccessToken(AccessToken accessToken)
        {
            Token = accessToken.Token;
            RefreshToken = accessToken.RefreshToken;
        }

        public AccessToken()
        {
        }
    }
}
