/*
 * Gives the host's urls by name. Each property passes a fixed name to GetUrlByName, which asks the
 * host on every access with null as the alternative value.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's named urls.</summary>
    public class URLs : IURLs
    {
        private readonly IGarmeVanLegacy legacy;

        public URLs(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        /// <summary>
        /// No value is cached, so a url changed on the host shows on the next read.
        /// </summary>
        public string Applications => GetUrlByName("Applications");
        public string BusyAnim => GetUrlByName("BusyAnim");
        public string Email => GetUrlByName("Email");
        public string Logout => GetUrlByName("Logout");
        public string MediaMail => GetUrlByName("MediaMail");
        public string NavError => GetUrlByName("NavError");
        public string Search => GetUrlByName("Search");
        public string SessionStartPage => GetUrlByName("SessionStartPage");
        public string StartPage => GetUrlByName("StartPage");

        public string GetUrlByName(string name)
        {
            return legacy.Ask(o => (string)o.URLs.GetUrlByName(name), null);
        }
    }
}
