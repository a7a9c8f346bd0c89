using System;
using System.Collections.Generic;
using System.Windows;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Logger;
using Microsoft.Win32;
using RenraNix.DispatcherWrapper;
using RenraNix.Handlers.Interfaces;
using RenraNix.ViewModels.Base;
using static WK.Libraries.WTL.ThemeListener;

namespace RenraNix.Handlers
{
    /// <summary>
    /// Puts the light or the dark dictionary that App adds into the application resources. The
    /// chosen theme in the general settings is "Light", "Dark" or "Default"; "Default" follows
    /// the Windows app theme, which ThemeListener reports changes of.
    /// </summary>
    public class ThemeHandler : IThemeHandler
    {
        private const string LightTheme = "Light";
        private const string DarkTheme = "Dark";
        // AppsUseLightTheme is 0 when Windows apps use the dark mode.
        private const string PersonalizeKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private readonly ISettingsHandler _settingsHandler;
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly Dictionary<string, ResourceDictionary> _resourceDictionaries = new();

        public event Action<string> ThemeHasChanged;

        public ThemeHandler(ISettingsHandler settingsHandler, IDispatcherWrapper dispatcherWrapper)
        {
            _settingsHandler = settingsHandler;
            _dispatcherWrapper = dispatcherWrapper;
        }

        public string CurrentThemeAssetsPath => IsLightTheme ? "/Assets/LightTheme" : "/Assets/DarkTheme";

        public string CurrentTheme { get; private set; }

        public bool IsLightTheme => CurrentTheme != DarkTheme;

        public bool SystemDefaultThemeIsLight { get; set; } = true;

        public void AddResourceDictionary(string theme, ResourceDictionary resourceDictionary)
        {
            _resourceDictionaries[theme] = resourceDictionary;
        }

        public void CheckForCurrentSystemTheme()
        {
            try
            {
                // A missing value counts as light, the Windows default.
                SystemDefaultThemeIsLight = Registry.GetValue(PersonalizeKey, "AppsUseLightTheme", 1) is not int value || value != 0;
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
            }
        }

        public void HandleTheme()
        {
            switch (_settingsHandler.GeneralSettings?.ChosenTheme)
            {
                case LightTheme:
                case DarkTheme:
                    ApplyTheme(_settingsHandler.GeneralSettings.ChosenTheme);
                    break;
                default:
                    SetSystemDefaultTheme();
                    break;
            }
        }

        public void ThemeSettingsHasChanged(object sender, ThemeSettingsChangedEventArgs e)
        {
            HandleTheme();
        }

        public void SetSystemDefaultTheme()
        {
            CheckForCurrentSystemTheme();
            ApplyTheme(SystemDefaultThemeIsLight ? LightTheme : DarkTheme);
        }

        /// <summary>
        /// Swaps the theme dictionary in the application resources and raises ThemeHasChanged;
        /// the theme already in place is left as it is.
        /// </summary>
        private void ApplyTheme(string theme)
        {
            if (theme == CurrentTheme || !_resourceDictionaries.TryGetValue(theme, out var resourceDictionary))
            {
                return;
            }

            _dispatcherWrapper.Invoke(Application.Current, () =>
            {
                var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
                foreach (var dictionary in _resourceDictionaries.Values)
                {
                    mergedDictionaries.Remove(dictionary);
                }

                mergedDictionaries.Add(resourceDictionary);
                CurrentTheme = theme;
                ViewModelBase.IsLightTheme = theme == LightTheme;
            });

            ThemeHasChanged?.Invoke(theme);
        }
    }
}
