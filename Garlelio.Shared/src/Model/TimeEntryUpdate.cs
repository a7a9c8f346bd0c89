/*
 * Carries a bulk change: the ids of the entries to update, the new values, and a changeFields list
 * of strings.
 */
namespace Garlelio.Shared.Model
{
    public class TimeEntryUpdate
    {
        public bool billable { get; set; }

        public string[] changeFields { get; set; }

        public string description { get; set; }

        public string projectId { get; set; }

        public string start { get; set; }

        public string[] tagIds { get; set; }

        public string taskId { get; set; }

        public string[] timeEntryIds { get; set; }
    }
}
