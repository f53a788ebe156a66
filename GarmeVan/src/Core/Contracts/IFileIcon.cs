/*
 * Returns an icon URL for a file path, or for an extension when extensionOnly is true.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IFileIcon
    {
        string GetUrl(string filePathOrExtension, bool extensionOnly);
    }
}
