/*
 * Stores a user's token pair. The copy constructor copies the id, both tokens and userId, and
 * throws on a null source.
 */
using System;

using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model.Token
{
    [Serializable]
    public class AuthToken : BaseModel
    {
        public string userId { get; set; }
        public string token { get; set; }
        public string refreshToken { get; set; }

        public AuthToken(AuthToken authToken)
        {
            id = authToken.id;
            token = authToken.token;
            refreshToken = authToken.refreshToken;
            userId = authToken.userId;
        }

        public AuthToken()
        {

        }
    }
}
