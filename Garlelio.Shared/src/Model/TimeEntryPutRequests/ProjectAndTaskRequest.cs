/*
 * Carries both the project id and the task id to assign.
 */
namespace Garlelio.Shared.Model.TimeEntryPutRequests
{
    public class ProjectAndTaskRequest
    {
        public string projectId { get; set; }
        public string taskId { get; set; }
    }
}
