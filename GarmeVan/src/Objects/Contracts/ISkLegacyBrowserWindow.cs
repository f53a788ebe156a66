using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.windows.skLegacy.skLegacyBrowserWindow")]
    public interface ISkLegacyBrowserWindow
    {
        bool create(int left, int top, int width, int height, string url);
    }
}
