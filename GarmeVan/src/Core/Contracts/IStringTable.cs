/*
 * Looks up a string by id, in the same way as ILanguage.GetString.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IStringTable
    {
        string GetString(string id);
    }
}
