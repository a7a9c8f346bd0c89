/*
 * Carries a time entry's new start time as a string.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class StartTimeRequest
    {
        public string start { get; set; }
    }
}
