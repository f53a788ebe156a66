/*
 * Holds the current language name. It starts from global.language.defaultLanguage in the app
 * configuration or, when that is missing or null, from the current culture's name. Setting a
 * different value raises LanguageChange; setting the same value, compared case-sensitively, raises
 * nothing.
 */
using System;
using System.Globalization;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The current language; it starts as the site's default language, else the system's.</summary>
    public class LanguageManager : ILanguageManager
    {
        private string currentLanguage;

        public event Action<string> LanguageChange;
        public event Action<int> KeyboardLayoutChange;

        public LanguageManager(IApplicationConfig applicationConfig)
        {
            currentLanguage = applicationConfig.Get("global.language.defaultLanguage", CultureInfo.CurrentCulture.Name);
        }

        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                if (currentLanguage != value)
                {
                    currentLanguage = value;
                    LanguageChange?.Invoke(value);
                }
            }
        }
    }
}
