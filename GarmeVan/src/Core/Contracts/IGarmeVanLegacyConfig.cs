/*
 * Exposes the legacy host's configuration as a Newtonsoft JSON object.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Core.Contracts
{
    public interface IGarmeVanLegacyConfig
    {
        JObject Config { get; }
    }
}
