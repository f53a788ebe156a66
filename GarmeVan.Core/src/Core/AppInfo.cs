using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>What the running app is; filled in by the sub-app at start.</summary>
    public class AppInfo : IAppInfo
    {
        public bool IsRoot { get; set; }

        public string AppGuid { get; set; }

        public string InstanceId { get; set; }

        public string Id { get; set; }

        public string StartMode { get; set; }
    }
}
