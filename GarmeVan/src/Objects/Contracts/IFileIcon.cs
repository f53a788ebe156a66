/*
 * RPC twin of Core's IFileIcon under system.fileIcon.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.fileIcon")]
    public interface IFileIcon
    {
        string getUrl(string filePathOrExtension, bool extensionOnly);
    }
}
