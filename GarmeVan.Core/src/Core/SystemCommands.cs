using System.Diagnostics;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>
    /// Log off, shut down, restart: runs the command named by system.logoffCommand, system.shutdownCommand,
    /// system.restartCommand in the configuration ("program arguments"), else Windows' shutdown.exe.
    /// </summary>
    public class SystemCommands : ISystem
    {
        private readonly IGarmeVanLegacyConfig config;

        public SystemCommands(IGarmeVanLegacyConfig config)
        {
            this.config = config;
        }

        public void Logoff()
        {
            Run("logoffCommand", "shutdown.exe /l");
        }

        public void Shutdown()
        {
            Run("shutdownCommand", "shutdown.exe /s /t 0");
        }

        public void Restart()
        {
            Run("restartCommand", "shutdown.exe /r /t 0");
        }

        private void Run(string setting, string defaultCommand)
        {
            string command = (string)config.Config["system"][setting] ?? defaultCommand;
            string[] parts = command.Split(new[] { ' ' }, 2);
            Process.Start(new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "") { UseShellExecute = false });
        }
    }
}
