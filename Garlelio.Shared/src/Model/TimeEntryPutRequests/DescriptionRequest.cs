/*
 * Carries a time entry's new description text.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class DescriptionRequest
    {
        public string description { get; set; }
    }
}
