using System;
using System.Collections.Generic;
using System.Linq;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using RenraNix.Extensions;
using RenraNix.Handlers.Interfaces;
using RenraNix.Helpers;

namespace RenraNix.Handlers
{
    /// <summary>
    /// Keeps the hot keys, the shortcut models they came from, and a temp list of global shortcuts
    /// that are being edited but not yet saved, so duplicates can be checked before anything is
    /// registered.
    /// </summary>
    public class ShortcutsHandler : IShortcutsHandler
    {
        private readonly List<HotKey> _allHotKeys = new List<HotKey>();
        private readonly List<ShortcutModel> _allShortcuts = new List<ShortcutModel>();
        private readonly List<ShortcutModel> _globalShortcutsTempList = new List<ShortcutModel>();

        //Global Shortcuts should be in the temp list
        //or already registered in the global shortcut list (this.GlobalShortcuts)
        private List<ShortcutModel> GlobalShortcuts => _allShortcuts.Where(x => x.IsGlobal).ToList();

        /// <summary>
        /// Recomputed on every access, so it always reflects the current contents of _allShortcuts;
        /// callers get a fresh copy and changes to it are not kept.
        /// </summary>
        private List<ShortcutModel> LocalShortcuts => _allShortcuts.Where(x => !x.IsGlobal).ToList();

        /// <summary>
        /// Adds the shortcut to the temp list so checking for the duplication can be done precisely
        /// </summary>
        /// <param name="shortcut"></param>
        public void AddToTempList(ShortcutModel shortcut)
        {
            // Local shortcuts list should not contain this shortcut
            if (LocalShortcuts.Any(x => x.IsEqualTo(shortcut)))
            {
                // A clash with a local shortcut is reported as an exception rather than a return
                // value, so callers must catch it.
                throw new Exception("Given shortcut exists in the local shortcuts list");
            }

            // If the given shortcut exists in the temp list
            // return, no longer needed to be added
            if (_globalShortcutsTempList.Any(x => x.IsEqualTo(shortcut)))
            {
                // Adding the same combination twice is a no-op, so the temp list holds each
                // combination at most once.
                return;
            }

            _globalShortcutsTempList.Add(shortcut);
        }

        /// <summary>
        /// Clears the global shortcuts temp list
        /// </summary>
        public void ClearTemplList()
        {
            _globalShortcutsTempList.Clear();
        }

        /// <summary>
        /// Disables the shortcut based on the given shortcutGroup which is defined in the ShortcutsGroup enum
        /// By default, all the shortcuts are disabled
        /// </summary>
        /// <param name="shortcutsGroup"></param>
        public void DisableShortcuts(ShortcutsGroup shortcutsGroup = ShortcutsGroup.ALL_SHORTCUTS)
        {
            if (_allHotKeys == null || _allHotKeys.Count == 0)
            {
                return;
            }

            foreach (var item in _allHotKeys)
            {
                if (item == null)
                {
                    continue;
                }

                // Shortcuts outside the requested group keep their current registration state.
                if (!item.Shortcut.BelongToGroup(shortcutsGroup))
                {
                    continue;
                }

                item.Unregister();
            }
        }

        public void DisableShortcut(ShortcutsGroup shortcut = ShortcutsGroup.ALL_SHORTCUTS)
        {
            if (_allHotKeys == null || _allHotKeys.Count == 0)
            {
                return;
            }

            // The match is by enum name: the ShortcutsGroup value's name must equal the shortcut's
            // ShortcutType name, otherwise nothing happens.
            var hotKey = _allHotKeys.FirstOrDefault(x => x.Shortcut.ShortcutType.ToString() == shortcut.ToString());

            if (hotKey == null)
            {
                return;
            }

            hotKey.Unregister();
            // Removing it from the temp list and blanking its text frees that key combination for
            // another shortcut in duplicate checks.
            RemoveFromTempList(hotKey.Shortcut);
            hotKey.Shortcut.Text = string.Empty;
        }

        /// <summary>
        /// Enables the shortcut based on the given shortcutGroup which is defined in the ShortcutsGroup enum
        /// By default, all the shortcuts are enabled
        /// </summary>
        /// <param name="shortcutsGroup"></param>
        public void EnableShortcuts(ShortcutsGroup shortcutsGroup = ShortcutsGroup.ALL_SHORTCUTS)
        {
            if (_allHotKeys == null || _allHotKeys.Count == 0)
            {
                return;
            }

            foreach (var item in _allHotKeys)
            {
                if (item == null)
                {
                    continue;
                }

                // Only hot keys in the requested group are registered; others keep their current
                // state.
                if (!item.Shortcut.BelongToGroup(shortcutsGroup))
                {
                    continue;
                }

                item.Register();
            }
        }

        /// <summary>
        /// Returns null when no shortcut of that type has been initialized.
        /// </summary>
        public ShortcutModel GetShortcutByType(Shortcuts shortcutType)
        {
            return _allShortcuts.FirstOrDefault(x => x.ShortcutType == shortcutType);
        }

        public string GetShortcutTextByType(Shortcuts shortcutType)
        {
            var result = _allShortcuts.FirstOrDefault(x => x.ShortcutType == shortcutType);

            if (result == null)
            {
                return string.Empty;
            }

            return result.Text;
        }

        /// <summary>
        /// Any previous hot keys are unregistered and disposed first, so reinitializing never
        /// leaves an old registration active.
        /// </summary>
        public void InitializeShortcuts(Action<HotKey> handlerAction, bool register = true, params ShortcutModel[] globalShortcuts)
        {
            foreach (var hotKey in _allHotKeys)
            {
                hotKey.Unregister();
                hotKey.Dispose();
            }

            _allHotKeys.Clear();
            _allShortcuts.Clear();
            // All three lists are rebuilt from globalShortcuts alone, so the temp list starts
            // empty after every initialization.
            _globalShortcutsTempList.Clear();

            foreach (var item in globalShortcuts)
            {
                _allShortcuts.Add(item);
            }

            foreach (var item in _allShortcuts)
            {
                // Each shortcut gets exactly one hot key, in the same order as the models.
                _allHotKeys.Add(item.ToHotKey(handlerAction, register));
            }
        }

        public void RemoveFromTempList(ShortcutModel shortcut)
        {
            _globalShortcutsTempList.Remove(shortcut);
        }

        /// <summary>
        /// Checks if given shortcut already exists in the LocalShortcuts list, GlobalShortcuts if custom property has been passed in.
        /// </summary>
        /// <param name="shortcut"></param>
        /// <param name="checkGlobalShortcutsFromTempList">if set to false, it will check the registered shortcuts</param>
        /// <returns>if the shortcut has been properly parsed, returns ture if the shortcut already exists, otherwise false</returns>
        public bool ShortcutAlreadyExists(ShortcutModel shortcut,
            bool checkGlobalShortcutsFromTempList = true)
        {
            // An unparsable shortcut counts as not existing, so a false result does not mean it
            // can be registered.
            if (!shortcut.TryParseShortcut(out var key, out var modifier))
            {
                return false;
            }

            // First, check in the local list
            if (LocalShortcuts.Any(x => x.IsEqualTo(shortcut)))
            {
                return true;
            }

            // return the registered global shortcuts if custom property has been passed in
            var globalShortcuts = checkGlobalShortcutsFromTempList ? _globalShortcutsTempList : GlobalShortcuts;

            // Then, check in the GlobalShortcuts list
            return globalShortcuts.Any(x => x.IsEqualTo(shortcut));
        }
    }
}
