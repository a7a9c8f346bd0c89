/*
 * Holds per-user container data as a plain storage record: a user id, a work capacity string, an
 * entry count and three string-keyed maps, two of which hold Period values. It has no mapping to
 * or from a domain model, and the default constructor leaves every map null.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;
using System.Collections.Generic;

namespace Garlelio.Infrastructure.Models
{
    public class GarlelioContainerDb : BaseModel
    {
        public string UserId { get; set; }
        public string WorkCapacity { get; set; }
        public int AllEntriesCount { get; set; }
        public Dictionary<string, string> DurationMap { get; set; }
        public Dictionary<string, Period> WeekStatusMap { get; set; }
        public Dictionary<string, Period> PeriodStatusMap { get; set; }

        public GarlelioContainerDb()
        {

        }
    }
}
