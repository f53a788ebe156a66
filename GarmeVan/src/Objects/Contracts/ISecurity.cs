using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.security")]
    public interface ISecurity
    {
        string limitedUserMyDocuments();
        string limitedUserName();
        string limitedUserProfileDir();
        string limitedUserSID();
        bool runningAsLimitedUser();
        bool systemSecurityConfigured();
    }
}
