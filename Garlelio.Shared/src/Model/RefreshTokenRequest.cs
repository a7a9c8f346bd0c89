/*
 * Holds a refresh token alone and, unlike the other models, has no Serializable attribute.
 */
namespace Garlelio.Shared.Model
{
  public class RefreshTokenRequest
    {
        public string refreshToken { get; set; }
    }
}
