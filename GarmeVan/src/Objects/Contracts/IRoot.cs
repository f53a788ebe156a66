using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.root")]
    public interface IRoot
    {
        string sendMessage(string message);
    }
}
