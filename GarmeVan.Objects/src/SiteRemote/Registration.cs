/*
 * Passes the core site remote's registration data straight through to script callers, without
 * caching or conversion.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts.SiteRemote;

namespace GarmeVan.Objects.SiteRemote
{
    public class Registration : IRegistration
    {
        private ISiteRemote coreSiteRemote;

        public Registration(ISiteRemote coreSiteRemote)
        {
            this.coreSiteRemote = coreSiteRemote;
        }


        public RegistrationData getConnectionInfo()
        {
            return coreSiteRemote.GetRegistrationData();
        }
    }
}
