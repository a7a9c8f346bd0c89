/*
 * Serializable wrapper around one access token string.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class GarlelioToken
    {
        public string garlelioAccessToken { get; set; }
    }
}
