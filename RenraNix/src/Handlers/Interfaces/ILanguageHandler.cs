/*
 * Declares the current UI language, the list of language names and language switching with a
 * LanguageChanged event. It also maps between Language values and their names.
 */
using System;
using System.Collections.Generic;
using Garlelio.Shared.Enums;
using RenraNix.ViewModels.Interfaces;
using Garlelio.Shared.Handlers.Interfaces;

namespace RenraNix.Handlers.Interfaces
{
    public interface ILanguageHandler
    {
        event Action<Language> LanguageChanged;
        Language CurrentLanguage { get; }
        List<string> LanguagesStringList { get; }

        /// <summary>
        /// silently defaults to false.
        /// </summary>
        void ChangeLanguage (Language language, bool silently = false);
        void SetLanguageOnAppStart (ISettingsHandler settingsHandler, ITimeTrackerViewModel timeTrackerViewModel, bool changeLanguage);
        Language GetLanguageByName (string language);
        /// <summary>
        /// Accepts a nullable Language, so callers may pass null.
        /// </summary>
        string GetLanguageName (Language? language);
    }
}
