using System.Diagnostics;
using System.IO;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    public class ExternalApps : IExternalApps
    {
        /// <summary>Starts the program, unless it runs already and is only to be activated.</summary>
        public void Run(string path, bool activateWhenRunning)
        {
            if (activateWhenRunning && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)).Length > 0)
            {
                return;
            }
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
        }

        /// <summary>The host's own application list; none here.</summary>
        public bool TryRunLegacy(string path, bool activateWhenRunning)
        {
            return false;
        }
    }
}
