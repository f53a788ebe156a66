/*
 * Reads and sets the host's taskbar visibility through the legacy object on every access, with
 * false as Ask's alternative value.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    public class SiteSkin : ISiteSkin
    {
        private readonly IGarmeVanLegacy legacy;

        public SiteSkin(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public bool TaskbarVisible
        {
            get { return legacy.Ask(o => (bool)o.SiteSkin.TaskbarVisible, false); }
            set { legacy.Tell(o => o.SiteSkin.TaskbarVisible = value); }
        }
    }
}
