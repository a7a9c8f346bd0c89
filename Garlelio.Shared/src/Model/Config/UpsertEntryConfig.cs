/*
 * Carries a time entry with its approval period, user and time zone for an upsert. All values are
 * stored without checks and are read-only afterwards.
 */
using Garlelio.Shared.Enums;

namespace Garlelio.Shared.Model.Config
{
    public class UpsertEntryConfig
    {
        public UpsertEntryConfig(TimeEntry timeEntry, ApprovalPeriod approvalPeriod, User user, System.TimeZoneInfo timeZoneInfo, bool fireContainerModifiedEvent = true)
        {
            TimeEntry = timeEntry;
            ApprovalPeriod = approvalPeriod;
            User = user;
            TimeZoneInfo = timeZoneInfo;
            // Defaults to true unless the caller passes false, and cannot be changed after
            // construction.
            FireContainerModifiedEvent = fireContainerModifiedEvent;
        }

        public TimeEntry TimeEntry { get; private set; }
        public ApprovalPeriod ApprovalPeriod { get; private set; }
        public User User { get; private set; }
        public System.TimeZoneInfo TimeZoneInfo { get; private set; }
        public bool FireContainerModifiedEvent { get; private set; }
    }
}
