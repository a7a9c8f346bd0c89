/*
 * Carries only the project id to assign to an entry.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class ProjectRequest
    {
        public string projectId { get; set; }
    }
}
