/*
 * Shortcut actions marked Serializable; NONE is 0, the value of an unassigned shortcut, and the
 * trailing comma is legal.
 */
using System;

namespace Garlelio.Shared.Enums
{
    [Serializable]
    public enum Shortcuts
    {
        NONE,
        SHOW_HIDE_APP,
        START_STOP_TIMER,
        CONTINUE_LAST,
        MANUAL_TIMER_MODE,
        SYNC,
        LOG_OUT,
        QUIT,
        AUTO_TRACKER,
        PREFERENCES,
        CONTINUE_LAST_STOP_TIMER,
    }
}
