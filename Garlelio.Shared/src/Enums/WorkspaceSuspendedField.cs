/*
 * Suspended-workspace fields: workspace name or workspace id; WORKSPACE_NAME is 0.
 */
namespace Garlelio.Shared.Enums
{
    public enum WorkspaceSuspendedField
    {
        WORKSPACE_NAME,
        WORKSPACE_ID
    }
}
