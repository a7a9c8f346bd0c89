/*
 * Selects shortcuts by group: all of them, global only, local only, or the single show/hide-app or
 * start/stop-timer shortcut.
 */
namespace RenraNix.Handlers.Interfaces
{
    public enum ShortcutsGroup
    {
        ALL_SHORTCUTS,
        GLOBAL_ONLY,
        LOCAL_ONLY,

        SHOW_HIDE_APP,
        START_STOP_TIMER
    }
}
