/*
 * Carries a token and a refresh token; the new modifier hides the base class's name member.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model.Token
{
    public class AuthResponse : BaseModel
    {
        public new string name { get; set; }
        public string token { get; set; }
        public string refreshToken { get; set; }
    }
}
