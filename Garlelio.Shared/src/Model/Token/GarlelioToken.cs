/*
 * Serializable holder for a single garlelioAccessToken string value.
 */
using System;

namespace Garlelio.Shared.Model.Token
{
    [Serializable]
    public class GarlelioToken
    {
        public string garlelioAccessToken { get; set; }
    }
}
