/*
 * Holds a start, an optional end, a duration string and a time zone; the copy constructor copies
 * all four values.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class TimeInterval
    {
        public TimeInterval()
        {
        }

        public TimeInterval(TimeInterval timeInterval)
        {
            // A null source leaves start at default(DateTime) and the other values null.
            if(timeInterval==null)
            {
                return;
            }
            start = timeInterval.start;
            end = timeInterval?.end;
            duration = timeInterval?.duration;
            timeZone = timeInterval?.timeZone;
        }

        public string duration { get; set; }

        public string timeZone { get; set; }

        public DateTime? end { get; set; }

        public DateTime start { get; set; }
    }
}
