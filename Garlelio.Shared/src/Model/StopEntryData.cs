/*
 * Holds the entry, workspace, user and end time that describe stopping one time entry.
 */
using Garlelio.Shared.Model.Base;
using System;

namespace Garlelio.Shared.Model
{
    public class StopEntryData : BaseModel
    {
        public string EntryId { get; set; }
        public string WorkspaceId { get; set; }
        public string UserId { get; set; }
        public DateTime EndTime { get; set; }
    }
}
