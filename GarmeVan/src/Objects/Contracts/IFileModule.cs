/*
 * RPC twin of Core's IFileModule under system.fileModule.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.fileModule")]
    public interface IFileModule
    {
        string getAssociatedExecutable(string filePath);
    }
}
