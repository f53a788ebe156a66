/*
 * Contract for a module-list entry; the WebViewApp's own Module implements Initialize as a no-op.
 */
namespace GarmeVan.Base.Contracts
{
    public interface IModule
    {
        void Initialize();
    }
}
