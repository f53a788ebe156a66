/*
 * Reads the kiosk configuration from the JSON file whose path the host reports. Each access of
 * Config asks the host for the path, reads and parses the file again, and returns a new object, so
 * changes to the returned JObject are never written back. Without a host, a path or the file, the
 * configuration is empty.
 */
using System;
using System.IO;
using System.Linq;
using GarmeVan.Core.Contracts;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Core
{
    /// <summary>
    /// The kiosk configuration: one JSON file whose path the legacy host knows (Config.JSONFile).
    /// </summary>
    public class GarmeVanLegacyConfig : IGarmeVanLegacyConfig, IConfig
    {
        private readonly IGarmeVanLegacy legacy;

        public GarmeVanLegacyConfig(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public JObject Config
        {
            get
            {
                string content = GetConfigContent();
                JObject config = content != null ? JObject.Parse(content) : new JObject();
                // Guarantees a system section, so callers can index config["system"] without a
                // null check.
                if (config["system"] == null)
                {
                    config["system"] = new JObject();
                }
                return config;
            }
        }

        public string GetConfigPath()
        {
            return legacy.Ask(o => (string)o.Config.JSONFile, null);
        }

        public string GetConfigContent()
        {
            string path = GetConfigPath();
            return path != null && File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>Whether the url starts with one of the listed urls.</summary>
        internal static bool MatchesAny(JToken urls, string url)
        {
            return urls != null && urls.Values<string>().Any(u => url.StartsWith(u, StringComparison.OrdinalIgnoreCase));
        }
    }
}
