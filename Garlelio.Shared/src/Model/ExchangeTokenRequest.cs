/*
 * Serializable request carrying a refresh token together with a user id.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class ExchangeTokenRequest
    {
        public string refreshToken { get; set; }
        public string userId { get; set; }
    }
}
