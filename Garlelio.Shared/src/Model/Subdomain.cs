/*
 * Holds a subdomain's name and whether it is enabled.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Subdomain
    {
        public string name { get; set; }
        public bool enabled { get; set; }
    }
}
