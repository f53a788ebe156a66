/*
 * Exposes the core language service to script code: the current two-letter ISO language name, and
 * localized strings looked up by ID, both passed through unchanged.
 */
using System.Text;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects.System
{
    public class Language : GarmeVan.Objects.Contracts.ILanguage
    {
        private GarmeVan.Core.Contracts.ILanguage language;

        public Language(IObjectModel objectModel, GarmeVan.Core.Contracts.ILanguage language)
        {
            this.language = language;
        }

        public string twoLetterISOLanguageName()
        {
            return language.TwoLetterISOLanguageName;
        }

        public string getString(string id)
        {
            return language.GetString(id);


        }
    }
}
