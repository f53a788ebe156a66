/*
 * Reads the dialog window limit from the kiosk configuration, whose file is read and parsed again
 * on every access of MaxAllowedWindows.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    public class Dialogs : IDialogs
    {
        private readonly IGarmeVanLegacyConfig config;

        public Dialogs(IGarmeVanLegacyConfig config)
        {
            this.config = config;
        }

        /// <summary>dialogs.maxAllowedWindows; no limit when absent.</summary>
        public int MaxAllowedWindows
        {
            // The (int?) cast also turns an explicit JSON null into null, so that falls back to
            // int.MaxValue as well.
            get { return (int?)config.Config["dialogs"]?["maxAllowedWindows"] ?? int.MaxValue; }
        }
    }
}
