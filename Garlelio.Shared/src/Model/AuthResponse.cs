/*
 * Holds an authentication reply: a name, an access token, a refresh token and a boolean flag.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class AuthResponse : BaseModel
    {
        public string name { get; set; }

        public string token { get; set; }

        public string refreshToken { get; set; }

        public bool _new { get; set; }
    }
}
