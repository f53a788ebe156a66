/*
 * Marker interface with no members; implementing it only tags a type as a view.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IView
    {
    }
}
