/*
 * Looks up the executable associated with a file, returned as a string.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IFileModule
    {
        string GetAssociatedExecutable(string filePath);
    }
}
