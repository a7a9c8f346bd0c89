/*
 * Idle time choices: ignore, discard, discard and continue, or add as a new entry.
 */
namespace Garlelio.Shared.Enums
{
    public enum IdleOption
    {
        IGNORE,
        DISCARD,
        DISCARD_CONTINUE,
        ADD_IDLE_AS_NEW_ENTRY
    }
}
