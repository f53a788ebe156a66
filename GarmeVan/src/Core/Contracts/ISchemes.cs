/*
 * Decides whether a URL scheme, given as a string, is permitted.
 */
namespace GarmeVan.Core.Contracts
{
    public interface ISchemes
    {
        bool IsSchemeAllowed(string scheme);
    }
}
