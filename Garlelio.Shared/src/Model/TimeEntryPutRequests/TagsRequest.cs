/*
 * Carries the tag ids to set on a time entry.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class TagsRequest
    {
        public string[] tagIds { get; set; }
    }
}
