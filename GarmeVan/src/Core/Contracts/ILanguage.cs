/*
 * The current language's two-letter ISO code, plus string lookup by id.
 */
namespace GarmeVan.Core.Contracts
{
    public interface ILanguage
    {
        string TwoLetterISOLanguageName { get; }

        string GetString(string id);
    }
}
