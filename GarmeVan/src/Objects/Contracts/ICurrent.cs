/*
 * RPC interface system.current, mirroring IAppInfo's guid, instance id, id and start mode.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.current")]
    public interface ICurrent
    {
        string guid();
        string instanceId();
        string id();
        string startMode();
    }
}
