/*
 * Reads the host's tray window height and visibility on the COM thread at each access, with no
 * caching; without a host the tray reads as hidden with height 0.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>The host's tray window.</summary>
    public class GarmeVanLegacyTraywindowInfo : IGarmeVanLegacyTraywindowInfo
    {
        private readonly IGarmeVanLegacy legacy;

        public GarmeVanLegacyTraywindowInfo(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public long Height
        {
            get { return legacy.Ask(o => (long)o.TraywindowInfo.Height, 0L); }
        }

        public bool Visible
        {
            get { return legacy.Ask(o => (bool)o.TraywindowInfo.Visible, false); }
        }
    }
}
