/*
 * Holds a websocket endpoint string together with its Apps settings.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Websockets
    {
        public string endpoint { get; set; }

        public Apps apps { get; set; }
    }
}
