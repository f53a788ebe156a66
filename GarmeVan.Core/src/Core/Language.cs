/*
 * Derives the two-letter code from the language manager's current name, e.g. de-DE gives de. Texts
 * are looked up in a string table resolved from the container on every call.
 */
using System.Globalization;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using Microsoft.Practices.Unity;

namespace GarmeVan.Core
{
    /// <summary>The current language and the string table's texts in it.</summary>
    public class Language : ILanguage
    {
        private readonly ILanguageManager languageManager;
        private readonly IUnityContainer container;

        public Language(ILanguageManager languageManager, IUnityContainer container)
        {
            this.languageManager = languageManager;
            this.container = container;
        }

        public string TwoLetterISOLanguageName
        {
            get { return new CultureInfo(languageManager.CurrentLanguage).TwoLetterISOLanguageName; }
        }

        public string GetString(string id)
        {
            // The string table is optional: when none is registered, lookups return null instead
            // of Resolve throwing.
            return container.IsRegistered<IStringTable>() ? container.Resolve<IStringTable>().GetString(id) : null;
        }
    }
}
