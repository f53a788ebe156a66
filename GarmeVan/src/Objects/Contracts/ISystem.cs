using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.system")]
    public interface ISystem
    {
        void logoff();
        void shutdown();
        void restart();
    }
}
