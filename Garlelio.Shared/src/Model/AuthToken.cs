/*
 * Serializable token pair tied to a user id, with copy and empty constructors.
 */
using System;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class AuthToken : BaseModel
    {
        public string userId { get; set; }

        public string token { get; set; }

        public string refreshToken { get; set; }

        /// <summary>
        /// Copies field by field, including the inherited id; a null argument throws
        /// NullReferenceException.
        /// </summary>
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
