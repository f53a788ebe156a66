/*
 * Reads the host's limited-user and security settings through Ask on every access; nothing is
 * cached and nothing can be set. Strings get "" and flags get false as Ask's alternative value.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    public class Security : ISecurity
    {
        private readonly IGarmeVanLegacy legacy;

        public Security(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public string LimitedUserMyDocuments
        {
            // Casts the dynamic result to string, so the host must give a string or null.
            get { return legacy.Ask(o => (string)o.Security.LimitedUserMyDocuments, ""); }
        }

        public string LimitedUserName
        {
            get { return legacy.Ask(o => (string)o.Security.LimitedUserName, ""); }
        }

        public string LimitedUserProfileDir
        {
            get { return legacy.Ask(o => (string)o.Security.LimitedUserProfileDir, ""); }
        }

        public string LimitedUserSID
        {
            get { return legacy.Ask(o => (string)o.Security.LimitedUserSID, ""); }
        }

        public bool RunningAsLimitedUser
        {
            get { return legacy.Ask(o => (bool)o.Security.RunningAsLimitedUser, false); }
        }

        public bool SystemSecurityConfigured
        {
            get { return legacy.Ask(o => (bool)o.Security.SystemSecurityConfigured, false); }
        }
    }
}
