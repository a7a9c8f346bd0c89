/*
 * Carries a time entry's new end time as a string.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class EndTimeRequest
    {
        public string end { get; set; }
    }
}
