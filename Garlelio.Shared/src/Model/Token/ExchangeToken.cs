/*
 * Serializable holder for a single exchangeToken string value.
 */
using System;

namespace Garlelio.Shared.Model.Token
{
    [Serializable]
    public class ExchangeToken
    {
        public string exchangeToken { get; set; }
    }
}
