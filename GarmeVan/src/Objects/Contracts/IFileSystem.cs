/*
 * RPC interface system.io.fileSystem: Exists answers directly, while the read, write, remove,
 * rename, copy, list and create-directory calls return nothing and take a callbackID instead.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.io.fileSystem")]
    public interface IFileSystem
    {
        bool Exists(string path);
        void ReadTextFile(string path, int callbackID);
        void WriteTextFile(string path, string text, bool append, int callbackID);
        void Remove(string path, int callbackID);
        void Rename(string path, string dest, int callbackID);
        void Copy(string path, string dest, int callbackID);
        void List(string path, int callbackID);
        void CreateDirectory(string path, int callbackID);
    }
}
