/*
 * Reports the limited user account's documents folder, name, profile directory and SID. It also
 * reports whether the process runs as that user and whether system security is configured. Each
 * value is read directly from the matching property of the legacy security service. This class
 * caches nothing, so every call reads the property again.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
    public class Security : ISecurity 
    {
        private IObjectModel objectModel;
        private IEventHub eventHub;
        private GarmeVan.Core.Contracts.SkLegacy.ISecurity security;

        public Security(IObjectModel objectModel, GarmeVan.Core.Contracts.SkLegacy.ISecurity security, IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.security = security;
        }

        public string limitedUserMyDocuments()
        {
            return this.security.LimitedUserMyDocuments;
        }

        public string limitedUserName()
        {
            return this.security.LimitedUserName;
        }

        public string limitedUserProfileDir()
        {
            return this.security.LimitedUserProfileDir;
        }

        public string limitedUserSID()
        {
            return this.security.LimitedUserSID;
        }

        public bool runningAsLimitedUser()
        {
            return this.security.RunningAsLimitedUser;
        }

        public bool systemSecurityConfigured()
        {
            return this.security.SystemSecurityConfigured;
        }
    }
}
