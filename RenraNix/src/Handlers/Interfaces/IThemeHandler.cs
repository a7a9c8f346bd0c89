/*
 * Declares theme state, adding resource dictionaries, theme handling and a ThemeHasChanged event
 * carrying a string.
 */
using System;
using System.Windows;
using RenraNix.ViewModels.Interfaces;
using static WK.Libraries.WTL.ThemeListener;

namespace RenraNix.Handlers.Interfaces
{
    public interface IThemeHandler
    {
        event Action<string> ThemeHasChanged;
        string CurrentThemeAssetsPath { get; }
        string CurrentTheme { get; }
        bool IsLightTheme { get; }
        /// <summary>
        /// The only settable member, so the system default can be written from outside.
        /// </summary>
        bool SystemDefaultThemeIsLight { get; set; }

        void AddResourceDictionary (string theme, ResourceDictionary resourceDictionary);
        void CheckForCurrentSystemTheme ();
        void HandleTheme ();
        /// <summary>
        /// Has the (sender, args) handler shape with ThemeListener's ThemeSettingsChangedEventArgs,
        /// so it can be attached as an event handler.
        /// </summary>
        void ThemeSettingsHasChanged (object sender, ThemeSettingsChangedEventArgs e);
        void SetSystemDefaultTheme ();
    }
}
