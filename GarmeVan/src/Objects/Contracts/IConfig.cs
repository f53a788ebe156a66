/*
 * RPC twin of Core's IConfig under system.config, with lower-case method names.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.config")]
    public interface IConfig
    {
        string getConfigPath();
        string getConfigContent();
    }
}
