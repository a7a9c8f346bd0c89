/*
 * Carries the new billable flag for a time entry.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class BillableRequest
    {
        public bool billable { get; set; }
    }
}
