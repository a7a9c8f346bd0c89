/*
 * Enumerations for idle-handling choices and a three-state checkbox value, with explicit integers.
 */
namespace Garlelio.Shared.Enums
{
    public enum IdleOptions
    {
        IGNORE = 0,
        DISCARD = 1,
        DISCARD_CONTINUE = 2,
        ADD_IDLE_AS_NEW_ENTRY = 3,
    }

    public enum CheckBoxState
    {
        UNCHECKED = 0,
        INTERMEDIATE = 1,
        CHECKED = 2
    }
}
