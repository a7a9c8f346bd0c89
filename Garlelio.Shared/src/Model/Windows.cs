/*
 * Serializable holder for a single endpoint string.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Windows
    {
        public string endpoint { get; set; }
    }
}
