/*
 * Reports the tray window's height and visibility by reading the core legacy tray window
 * properties on each call, so the results match the current core values.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class TraywindowInfo : Contracts.ISkLegacyTraywindowInfo
    {
        private IGarmeVanLegacyTraywindowInfo legacyTraywindowInfo;

        public TraywindowInfo(IGarmeVanLegacyTraywindowInfo legacyTraywindowInfo)
        {
            this.legacyTraywindowInfo = legacyTraywindowInfo;
        }

        public long height()
        {
            return legacyTraywindowInfo.Height;
        }

        public bool visible()
        {
            return legacyTraywindowInfo.Visible;
        }
    }
}
