/*
 * Actions on a time entry; NONE is 0, so an unset value means none.
 */
namespace Garlelio.Shared.Enums
{
    public enum EntryAction
    {
        NONE,
        DELETE,
        DISCARD,
        START,
        STOP,
        MANUAL_ADD,
        CONTINUE,
        DUPLICATE
    }
}
