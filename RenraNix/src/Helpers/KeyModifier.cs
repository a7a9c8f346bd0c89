/*
 * Flags enum where each modifier has its own bit, so they combine; for example Ctrl | Shift gives
 * 2 + 4 = 6.
 */
using System;

namespace RenraNix.Helpers
{
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8
    }
}
