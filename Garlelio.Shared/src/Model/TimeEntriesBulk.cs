/*
 * TimeEntriesBulk carries a batch of time entries together with duration and status maps keyed by
 * string. TimeEntriesBulkDbData keeps the same count and maps without the entry list and adds
 * workspace and user ids.
 */
using Garlelio.Shared.JsonConverters;
using System;
using System.Collections.Generic;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class TimeEntriesBulk
    {
        [JsonCustom]
        public int allEntriesCount { get; set; }

        public Dictionary<string, string> durationMap { get; set; }
        public List<TimeEntry> timeEntriesList { get; set; }
        /// <summary>
        /// Both status maps hold Period values keyed by string, and either can be null when absent.
        /// </summary>
        public Dictionary<string, Period> weekStatusMap { get; set; }
        public Dictionary<string, Period> periodStatusMap { get; set; }
    }

    /// <summary>
    /// Unlike TimeEntriesBulk, allEntriesCount here has no JsonCustom mark and there is no entry
    /// list.
    /// </summary>
    public class TimeEntriesBulkDbData : BaseModel
    {
        public string workspaceId { get; set; }
        public string userId { get; set; }
        public int allEntriesCount { get; set; }
        public Dictionary<string, string> durationMap { get;  set; }
        public Dictionary<string, Period> weekStatusMap { get; set; }
        public Dictionary<string, Period> periodStatusMap { get; set;}
    }
}
