/*
 * Wraps the websocket settings for synchronization.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Synchronization
    {
        public Websockets websockets { get; set; }
    }
}
