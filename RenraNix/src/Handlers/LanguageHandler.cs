/*
 * Switches the application's language and keeps a list of display names whose positions match
 * Language values. A change applies the language's culture to the localization strings, the app
 * culture and the library culture. It then rebuilds the period-title translations in the data
 * manager and the name list, and raises LanguageChanged unless asked to stay silent. At startup,
 * the stored setting is normalised to a valid language, applied if needed, and written back only
 * when normalising altered it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Managers.DataManager;
using RenraNix.Handlers.Interfaces;
using Garlelio.Shared.Extensions;
using RenraNix.ViewModels.Interfaces;
using RenraNix.Localization;
using Haley.Utils;
using Garlelio.Shared.Handlers.Interfaces;

namespace RenraNix.Handlers
{
    public class LanguageHandler : ILanguageHandler
    {
        private readonly IDataManager _dataManger;

        /// <summary>
        /// Not raised when ChangeLanguage is called with silently set to true, as the startup path
        /// does.
        /// </summary>
        public event Action<Language> LanguageChanged;

        public LanguageHandler(IDataManager dataManager)
        {
            _dataManger = dataManager;
            // The list is built once here under whatever culture is current, and rebuilt on each
            // language change.
            SetupLanguagesStringList();
        }

        #region Insterfaces
        #region ILanguageHandler

        public Language CurrentLanguage { get; private set; }

        public List<string> LanguagesStringList { get; private set; }

        public void ChangeLanguage(Language language, bool silently = false)
        {
            CurrentLanguage = language;
            var culture = new CultureInfo(language.GetLanguageCode());
            LocalizationStrings.Culture = culture;
            AppCulture.CurrentCulture = culture;
            AppCulture.CurrentUICulture = culture;
            LangUtils.ChangeCulture(culture);
            // The dictionary is replaced after the culture is set, so these strings are read under
            // the new culture.
            _dataManger.PeriodTitleTranslations = new Dictionary<PeriodTitle, string>()
            {
                { PeriodTitle.THIS_WEEK, LocalizationStrings.ThisWeekTotal },
                { PeriodTitle.LAST_WEEK, LocalizationStrings.LastWeek },
                { PeriodTitle.THIS_MONTH, LocalizationStrings.ThisMonth },
                { PeriodTitle.LAST_MONTH, LocalizationStrings.LastMonth },
                { PeriodTitle.NOT_SYNC, LocalizationStrings.NotSync },
                { PeriodTitle.TODAY, LocalizationStrings.Today },
                { PeriodTitle.YESTERDAY, LocalizationStrings.Yesterday }
            };

            // Rebuilt so the first, localized entry follows the new culture.
            SetupLanguagesStringList();

            if (!silently)
                LanguageChanged?.Invoke(language);
        }

        public void SetLanguageOnAppStart(ISettingsHandler settingsHandler, ITimeTrackerViewModel timeTrackerViewModel, bool changeLanguage)
        {
            var language = GetValidLanguage(settingsHandler.GeneralSettings?.Language);
            // Compares the stored value with the normalised one; only a difference, such as an
            // undefined value becoming ENG, triggers a settings save.
            var updateRequired = (settingsHandler.GeneralSettings.Language != language);

            // The language is switched only when asked and when it differs from the current one.
            // The data manager is then refreshed with entries re-rendered.
            if (changeLanguage && CurrentLanguage != language)
            {
                ChangeLanguage(language, true);
                timeTrackerViewModel?.UpdateDataManager(renderEntries: true);
            }

            settingsHandler.GeneralSettings.Language = language;

            if(updateRequired)
                settingsHandler.UpdateGeneralSettings();
        }

        public Language GetLanguageByName(string language)
        {
            // The list position is cast straight to Language, so entry i means enum value i. An
            // unknown name falls back to AUTO.
            var index = LanguagesStringList.IndexOf(language);
            if (index < 0) return Language.AUTO;
            return (Language)index;
        }

        public string GetLanguageName(Language? language)
        {
            // No language maps to the first entry, the localized "set automatically" text.
            if (!language.HasValue)
                return LanguagesStringList[0];

            return LanguagesStringList[(int)language];
        }

        #endregion
        #endregion
        #region Methods

        private void SetupLanguagesStringList()
        {
            // Entry 0 is the localized "set automatically" text, which stands in for the enum's
            // first description. Descriptions from index 1 onward follow, keeping positions equal
            // to enum values.
            var setLanguageString = new List<string>(1) {LocalizationStrings.SetAutomatically };
            LanguagesStringList = setLanguageString;
            var languageStringList = typeof(Language).GetDescriptions();
            for (var i = 1; i < languageStringList.Count; i++)
            {
                LanguagesStringList.Add(languageStringList[i]);
            }
        }

        /// <summary>
        /// Null gives AUTO, a defined value is returned unchanged, and any undefined numeric value,
        /// for example one cast from a stored integer, falls back to ENG.
        /// </summary>
        internal static Language GetValidLanguage(Language? language)
        {
            // if language not set
            if (!language.HasValue)
                return Language.AUTO;

            // if language is in list of languages
            if (Enum.IsDefined(typeof(Language), language.Value))
                return language.Value;

            return Language.ENG;
        }

        #endregion
    }
}
