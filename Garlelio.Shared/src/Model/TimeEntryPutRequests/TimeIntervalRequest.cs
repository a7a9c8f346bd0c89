/*
 * Carries both the start and end times as strings.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class TimeIntervalRequest
    {
        public string start { get; set; }
        public string end { get; set; }
    }
}
