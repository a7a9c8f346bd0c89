/*
 * Defines the contract for keyboard shortcut handling: registering shortcuts against a hotkey
 * callback, enabling or disabling them by group, looking them up by type, keeping a temporary list
 * and checking for duplicates. Its static members build the displayed shortcut text and the
 * default start/stop timer and show/hide app models, each with empty key text.
 */
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using RenraNix.Helpers;
using System;
using System.Text;

namespace RenraNix.Handlers.Interfaces;

public interface IShortcutsHandler
{
    /// <summary>
    /// Joins the keys with '+' and adds none after the last one. For example, ("Ctrl", "Shift",
    /// "T") gives "Ctrl+Shift+T", and an empty array gives an empty string.
    /// </summary>
    static string CreateShortcutText(params string[] keys)
    {
        var sb = new StringBuilder();
        for (var i = 0; i < keys.Length; i++)
        {
            sb.Append(keys[i]);
            if (i != keys.Length - 1)
            {
                sb.Append('+');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// These are expression-bodied, so each read returns a new model instance.
    /// </summary>
    static ShortcutModel DefaultStartStopTimerShortcut => new(Shortcuts.START_STOP_TIMER, string.Empty);
    static ShortcutModel DefaultShowHideAppShortcut => new(Shortcuts.SHOW_HIDE_APP, string.Empty);

    void InitializeShortcuts(Action<HotKey> handlerAction, bool register = true, params ShortcutModel[] globalShortcuts);
    void EnableShortcuts(ShortcutsGroup shortcutsGroup = ShortcutsGroup.ALL_SHORTCUTS);
    void DisableShortcuts(ShortcutsGroup shortcutsGroup = ShortcutsGroup.ALL_SHORTCUTS);
    void DisableShortcut(ShortcutsGroup shortcutsGroup = ShortcutsGroup.ALL_SHORTCUTS);
    string GetShortcutTextByType(Shortcuts shortcutType);
    ShortcutModel GetShortcutByType(Shortcuts shortcutType);

    void AddToTempList(ShortcutModel shortcut);
    void RemoveFromTempList(ShortcutModel shortcut);
    void ClearTemplList();

    /// <summary>
    /// Check if shortcut already exists.
    /// </summary>
    bool ShortcutAlreadyExists(ShortcutModel shortcut, bool checkGlobalShortcutsFromTempList = true);
}
