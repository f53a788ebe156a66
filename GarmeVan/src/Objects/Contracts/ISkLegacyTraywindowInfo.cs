using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.windows.skLegacy.skLegacyTraywindowInfo")]
    public interface ISkLegacyTraywindowInfo
    {
        long height();
        bool visible();
    }
}
