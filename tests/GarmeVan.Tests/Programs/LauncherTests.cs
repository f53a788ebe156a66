/*
 * Tests two parts of the launcher: the registry flag that records whether the program last exited
 * cleanly, and the writer that captures debug output and sends it to NLog. The registry test saves
 * the flag first and writes it back at the end. The log test swaps in a memory-only NLog
 * configuration and restores the previous one afterwards. It also starts a short-lived child
 * process whose name makes the launcher keep that process's lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using GarmeVan.Launcher;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace GarmeVan.Tests.Programs
{
    public class LauncherTests
    {
        [Fact]
        public void CleanExitFlagIsADwordUnderCurrentUserAndMissingReadsAsClean()
        {
            // read back through RegistryAccess only: Mono caches keys per handle and spelling of the path
            const string root = @"HKEY_CURRENT_USER\SOFTWARE\DRALEVIO\GarmeVan\";
            // The old value, or null when it is absent, is written back in finally, with absent
            // restored as 1.
            object previous = RegistryAccess.GetValue(root, "HasNGExitedSuccessfully", null);
            try
            {
                RegistryAccess.HasNGExitedSuccessfully = true;
                // After the value is set to null, the flag must still read as true.
                RegistryAccess.SetValue(root, "HasNGExitedSuccessfully", null);
                Assert.True(RegistryAccess.HasNGExitedSuccessfully);

                RegistryAccess.HasNGExitedSuccessfully = false;
                // false is stored as the integer 0, the DWORD the test name refers to.
                Assert.Equal(0, RegistryAccess.GetValue(root, "HasNGExitedSuccessfully", null));
                Assert.False(RegistryAccess.HasNGExitedSuccessfully);

                RegistryAccess.HasNGExitedSuccessfully = true;
                Assert.True(RegistryAccess.HasNGExitedSuccessfully);

                // A path under HKEY_USERS is refused with InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => RegistryAccess.GetValue(@"HKEY_USERS\X", "v", 1));
            }
            finally
            {
                RegistryAccess.SetValue(root, "HasNGExitedSuccessfully", previous ?? 1);
            }
        }

        [Fact]
        public void CapturedDebugOutputIsFilteredAndRoutedToTheTwoLoggers()
        {
            var main = new MemoryTarget { Layout = "${message}" };
            var console = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            // Each rule matches one logger name exactly, so the console logger's lines do not
            // reach the main target through this rule.
            config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, main, "GarmeVanNG");
            config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, console, "GarmeVanNG.Console");
            var previous = LogManager.Configuration;
            LogManager.Configuration = config;

            // a process whose name starts with "GarmeVan." (the launcher keeps all of its lines)
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The sleep binary is copied under a name starting with "GarmeVan." so the child
            // counts as one of the program's processes; sleeping 30 seconds keeps it alive for the
            // test.
            File.Copy("/bin/sleep", Path.Combine(dir, "GarmeVan.Sleep"));
            var child = Process.Start(Path.Combine(dir, "GarmeVan.Sleep"), "30");
            int self = Process.GetCurrentProcess().Id;
            try
            {
                LogWriter.Start();
                // Only this process's lines starting with "SKNG:" are expected in the main log,
                // prefixed with the process id and a colon; the unprefixed line and the line
                // written after Stop must be dropped.
                Trace.WriteLine("SKNG: launcher test line");
                Trace.WriteLine("launcher test line without prefix");
                // From the child, the page console message goes only to the console logger, while
                // its other line goes to the main logger.
                LogWriter.DebugMonitor_OnOutputDebugString(child.Id, "Console Message (BID:1) from the page");
                LogWriter.DebugMonitor_OnOutputDebugString(child.Id, "GarmeVan.CefApp.exe Error: something");
                LogWriter.Stop();
                Trace.WriteLine("SKNG: launcher test line after stop");

                Assert.Contains(self + ": SKNG: launcher test line", main.Logs);
                Assert.Contains(child.Id + ": GarmeVan.CefApp.exe Error: something", main.Logs);
                Assert.Equal(new[] { child.Id + ": Console Message (BID:1) from the page" }, console.Logs);
                Assert.DoesNotContain(main.Logs, l => l.Contains("without prefix") || l.Contains("after stop") || l.Contains("Console Message"));
            }
            finally
            {
                // Stop is called again in case the test failed before the first Stop; then the
                // child is killed, its folder deleted and the NLog configuration restored.
                LogWriter.Stop();
                child.Kill();
                Directory.Delete(dir, true);
                LogManager.Configuration = previous;
            }
        }
    }
}
