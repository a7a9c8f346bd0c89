/*
 * Kind of change: none, added, deleted or modified; ILocalDataHandler's event pairs it with ids.
 */
namespace Garlelio.Shared.Enums
{
    public enum ResourceStatus
    {
        NONE,
        ADDED,
        DELETED,
        MODIFIED
    }
}
