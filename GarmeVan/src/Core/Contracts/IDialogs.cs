/*
 * Read-only access to the maximum number of windows allowed.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IDialogs
    {
        int MaxAllowedWindows { get; }
    }
}
