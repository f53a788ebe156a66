/*
 * Captures debug-output strings from processes on the machine and forwards the relevant ones to
 * NLog. Start creates two loggers and hooks the debug monitor only when the first logging rule
 * enables some level. Each captured line passes the IsRelevant filter and then goes to either the
 * console logger or the main logger. Lines on the main path are also checked for one error pattern
 * that ends the whole launcher process.
 */
using DbMon.NET;
using NLog;
using NLog.Config;
using System;
using System.Diagnostics;
using System.Linq;

namespace GarmeVan.Launcher
{
    internal static class LogWriter
    {
        private static Logger logger;
        private static Logger cefConsoleLogger;
        private static bool loggerIsRunning;

        public static void Start()
        {
            try
            {
                logger = LogManager.GetLogger("GarmeVanNG");
                cefConsoleLogger = LogManager.GetLogger("GarmeVanNG.Console");

                LoggingRule firstRule = LogManager.Configuration.LoggingRules.FirstOrDefault();
                // Any failure here, such as a missing NLog configuration, is caught below; capture
                // then stays off and loggerIsRunning stays false, which turns Stop into a no-op.
                if (firstRule != null && firstRule.Levels.Count > 0)
                {
                    DebugMonitor.OnOutputDebugString += DebugMonitor_OnOutputDebugString;
                    DebugMonitor.Start();
                    loggerIsRunning = true;
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("SKNG: Cannot capture log messages (possible reasons: 1. DebugView already running, 2. no nlog.config found. " + e.ToString());
            }
        }

        public static void Stop()
        {
            if (!loggerIsRunning)
            {
                return;
            }
            loggerIsRunning = false;
            DebugMonitor.Stop();
        }

        public static void DebugMonitor_OnOutputDebugString(int pid, string text)
        {
            if (IsRelevant(pid, text))
            {
                // Console lines return early, so they are never checked for the critical error.
                if (text.StartsWith("Console Message (BID:"))
                {
                    cefConsoleLogger.Debug(pid.ToString() + ": " + text);
                    return;
                }

                logger.Debug(pid.ToString() + ": " + text);
                HandlePotentialCriticalCefError(text);
            }
        }
        static void HandlePotentialCriticalCefError(string text)
        {
            text = text.Trim();
            if (text.StartsWith("GarmeVan.CefApp.exe Error:")
                && text.EndsWith("ERROR:backend_impl.cc(1021)] Critical error found -8"))
            {
                // This fires only when the trimmed line has both the exact prefix and the exact
                // suffix. The kill skips MainApp.CleanUp, so the clean-exit flag stays 0 and the
                // next start logs a warning.
                Process.GetCurrentProcess().Kill();
            }
        }
        private static bool IsRelevant(int pid, string text)
        {
            // Lines with this prefix are accepted from any process, including the launcher's own
            // Trace.WriteLine output.
            if (text.StartsWith("SKNG:"))
            {
                return true;
            }

            Process process = null;
            try
            {
                // GetProcessById throws once the sender has exited, and the catch then drops the
                // line.
                process = Process.GetProcessById(pid);
                return (process != null && process.ProcessName.StartsWith("GarmeVan."));
            }
            catch
            {
                return false;
            }
        }
    }
}
