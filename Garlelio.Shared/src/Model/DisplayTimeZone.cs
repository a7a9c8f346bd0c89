/*
 * Pairs an IANA zone id with its UTC offset and a display string. ToString returns that display
 * string.
 */
using System;

namespace Garlelio.Shared.Model
{
    public class DisplayTimeZone
    {
        public string Display { get; set; }
        public string IanaId { get; set; }
        public TimeSpan UtcOffset { get; set; }
        public override string ToString() => Display;
    }
}
