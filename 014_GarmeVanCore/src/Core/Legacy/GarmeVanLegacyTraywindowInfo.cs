using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>The host's tray window; there is none here.</summary>
    public class GarmeVanLegacyTraywindowInfo : IGarmeVanLegacyTraywindowInfo
    {
        public long Height
        {
            get { return 0; }
        }

        public bool Visible
        {
            get { return false; }
        }
    }
}
