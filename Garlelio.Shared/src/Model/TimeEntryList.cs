/*
 * Packs the ids of a list of time entries into an array in list order; a null list leaves the
 * array null and an empty list gives an empty array.
 */
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    public class TimeEntryList
    {
        public TimeEntryList()
        {
        }

        public TimeEntryList(List<TimeEntry> timeEntries)
        {
            if(timeEntries==null)
            {
                return;
            }
            timeEntryIds = new string[timeEntries.Count];
            for (var i = 0; i < timeEntries.Count; i++)
            {
                timeEntryIds[i] = timeEntries[i].id;
            }
        }

        public string[] timeEntryIds { get; set; }
    }
}
