using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.uniqueID")]
    public interface IUniqueID
    {
        int next();
    }
}
