/*
 * Identifies a pomodoro break entry by id, user and workspace.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class PomodoroBreakEntry : BaseModel
    {
        public string UserId { get; set; }
        public string WorkspaceId { get; set; }

        public PomodoroBreakEntry() { }

        public PomodoroBreakEntry(string id, string userId, string workspaceId)
        {
            // The id property comes from BaseModel. The parameterless constructor leaves all three
            // values null.
            this.id = id;
            UserId = userId;
            WorkspaceId = workspaceId;
        }
    }
}
