/*
 * Exposes the core site skin's taskbar visibility as a getter and setter pair that read and write
 * the core property directly, with no caching or validation.
 */
using GarmeVan.Objects.Contracts.SkLegacy;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class SiteSkin : ISiteSkin
    {
        private Core.Contracts.SkLegacy.ISiteSkin siteSkin;

        public SiteSkin(Core.Contracts.SkLegacy.ISiteSkin siteSkin)
        {
            this.siteSkin = siteSkin;
        }

        public bool getTaskbarVisible()
        {
            return siteSkin.TaskbarVisible;
        }

        public void setTaskbarVisible(bool visible)
        {
            siteSkin.TaskbarVisible = visible;
        }
    }
}
