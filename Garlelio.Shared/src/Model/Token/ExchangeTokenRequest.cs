/*
 * Carries a refresh token together with the id of its user.
 */
using System;

namespace Garlelio.Shared.Model.Token
{
    [Serializable]
    public class ExchangeTokenRequest
    {
        public string refreshToken { get; set; }
        public string userId { get; set; }
    }
}
