using Dralevio.JsonRPC;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Objects.Contracts.SiteRemote
{
    [RPCInterface("system.siteRemote.registration")]
    public interface IRegistration
    {
        RegistrationData getConnectionInfo();
    }
}
