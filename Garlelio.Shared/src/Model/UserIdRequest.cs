/*
 * Carries a single userId string as a serializable request.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class UserIdRequest
    {
        public string userId { get; set; }
    }
}
