/*
 * RPC interface system.environment: reads environment variables, expands text and names the OS.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.environment")]
    public interface IEnvironment
    {
        string getVariable(string name);
        string expand(string text);
        string os();
    }
}
