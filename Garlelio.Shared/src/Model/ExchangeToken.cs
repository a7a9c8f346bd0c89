/*
 * Serializable wrapper holding a single exchange token string.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class ExchangeToken
    {
        public string exchangeToken { get; set; }
        
    }
}
