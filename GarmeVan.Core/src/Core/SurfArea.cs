/*
 * Checks urls against the configuration's surfArea section, which is read afresh on each call, so
 * configuration changes apply at once.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>The urls one may surf to: those starting with an entry of surfArea.allowedUrls, all when it is empty.</summary>
    public class SurfArea : ISurfArea
    {
        private readonly IGarmeVanLegacyConfig config;

        public SurfArea(IGarmeVanLegacyConfig config)
        {
            this.config = config;
        }

        public bool CanFilter
        {
            // True only when allowedUrls exists and has entries.
            get { return config.Config["surfArea"]?["allowedUrls"]?.HasValues == true; }
        }

        public bool DisplayWarningDialog
        {
            // A missing value casts to null and therefore gives false.
            get { return (bool?)config.Config["surfArea"]?["displayWarningDialog"] ?? false; }
        }

        public SurfAreaRestriction CheckRestrictions(string url, bool isSubFrame)
        {
            var allowedUrls = config.Config["surfArea"]?["allowedUrls"];
            // When there are no entries, every url is allowed; otherwise
            // GarmeVanLegacyConfig.MatchesAny decides.
            if (allowedUrls?.HasValues != true || GarmeVanLegacyConfig.MatchesAny(allowedUrls, url))
            {
                return SurfAreaRestriction.Allowed;
            }
            return SurfAreaRestriction.NotAllowed;
        }
    }
}
