using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.screens")]
    public interface IScreens
    {
        IScreen[] GetScreens();
    }
}
