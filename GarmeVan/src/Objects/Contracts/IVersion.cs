using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.version")]
    public interface IVersion
    {
        string buildDateTime();
        int buildNumber();
        int majorVersion();
        int minorVersion();
        string versionString();
    }
}
