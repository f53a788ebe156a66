using System.Diagnostics;
using System.IO;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    public class ExternalApps : IExternalApps
    {
        private readonly IGarmeVanLegacy legacy;

        public ExternalApps(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        /// <summary>Starts the program, unless it runs already and is only to be activated.</summary>
        public void Run(string path, bool activateWhenRunning)
        {
            if (activateWhenRunning && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Length > 0)
            {
                return;
            }
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
        }

        /// <summary>Runs the program through the host's own application list; false if the list lacks it.</summary>
        public bool TryRunLegacy(string path, bool activateWhenRunning)
        {
            return legacy.Ask(o => (bool)o.ExternalApps.TryRun(path, activateWhenRunning), false);
        }
    }
}
