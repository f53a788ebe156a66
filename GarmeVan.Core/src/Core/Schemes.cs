/*
 * Decides whether a URL scheme is allowed by checking the configuration's schemes.blocked list on
 * every call, ignoring case.
 */
using System;
using System.Linq;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    public class Schemes : ISchemes
    {
        private readonly IGarmeVanLegacyConfig config;

        public Schemes(IGarmeVanLegacyConfig config)
        {
            this.config = config;
        }

        /// <summary>Every scheme but those listed in schemes.blocked.</summary>
        public bool IsSchemeAllowed(string scheme)
        {
            var blocked = config.Config["schemes"]?["blocked"];
            // A missing section or list allows every scheme. With blocked ["FILE"], "file" gives
            // false and "http" gives true.
            return blocked == null || !blocked.Values<string>().Contains(scheme, StringComparer.OrdinalIgnoreCase);
        }
    }
}
