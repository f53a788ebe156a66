/*
 * Reports details of the running app: its GUID, instance ID, ID and start mode. Each value is
 * returned straight from the app info supplied at construction.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
    public class Current : ICurrent
    {
        private IAppInfo appInfo;

        public Current(IAppInfo appInfo)
        {
            this.appInfo = appInfo;
        }

        public string guid()
        {
            return this.appInfo.AppGuid;
        }

        public string instanceId()
        {
            return this.appInfo.InstanceId;
        }

        public string id()
        {
            return this.appInfo.Id;
        }

        public string startMode()
        {
            return this.appInfo.StartMode;
        }
    }
}
