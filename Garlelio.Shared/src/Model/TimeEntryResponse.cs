/*
 * Carries the lock state and time interval returned for a time entry.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class TimeEntryResponse: BaseModel
    {
        public bool isLocked { get; set; }

        public TimeInterval timeInterval { get; set; }
    }
}
