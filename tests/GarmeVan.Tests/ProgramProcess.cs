/*
 * Starts a program under mono in the build's bin folder and gathers every stdout and stderr line
 * into one list. A lock on that list guards it and also serves as the monitor that waiters are
 * pulsed on. WaitFor scans the list from the start, so a line seen earlier also satisfies any
 * later wait that matches it. Subclasses use the protected constructor and call Start themselves
 * once their files and environment are ready; Dispose kills the program if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace GarmeVan.Tests
{
    /// <summary>Runs "mono exe arguments" in out/bin (MONO_IOMAP=all) as the launcher does and collects its stdout and stderr lines.</summary>
    internal class ProgramProcess : IDisposable
    {
        /// <summary>
        /// The bin folder sits beside the folder that holds the test assembly and is resolved to an
        /// absolute path.
        /// </summary>
        public static readonly string BinDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ProgramProcess).Assembly.Location), "..", "bin"));

        private readonly List<string> lines = new List<string>();
        private Process process;

        /// <summary>A TCP port on the loopback that is free right now.</summary>
        public static int FreePort()
        {
            // Binding port 0 lets the operating system pick an unused port, which is read back and
            // released so a program can bind it.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public ProgramProcess(string exe, string arguments, IDictionary<string, string> environment = null)
        {
            Start(exe, arguments, environment ?? new Dictionary<string, string>());
        }

        protected ProgramProcess()
        {
        }

        protected void Start(string exe, string arguments, IEnumerable<KeyValuePair<string, string>> environment)
        {
            var startInfo = new ProcessStartInfo("mono", exe + " " + arguments)
            {
                WorkingDirectory = BinDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // This is set before the caller's variables, so a caller's entry with the same name
            // replaces it.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var variable in environment)
            {
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            }
            process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (s, e) => Add(e.Data);
            process.ErrorDataReceived += (s, e) => Add(e.Data);
            process.Start();
            // Asynchronous reading can begin only after Start; both streams feed the same list, so
            // their lines interleave in arrival order.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        private void Add(string line)
        {
            // The handlers receive null when a stream ends, and it is not stored.
            if (line == null)
            {
                return;
            }
            lock (lines)
            {
                lines.Add(line);
                // Wakes every WaitFor blocked on the list so that it rescans for its text.
                Monitor.PulseAll(lines);
            }
        }

        public string Output
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        /// <summary>Waits (bounded) for an output line containing the text and returns it.</summary>
        public string WaitFor(string text)
        {
            // The overall limit is 30 seconds from the call.
            var end = DateTime.UtcNow.AddSeconds(30);
            lock (lines)
            {
                while (true)
                {
                    var line = lines.FirstOrDefault(l => l.Contains(text));
                    if (line != null)
                    {
                        return line;
                    }
                    var left = end - DateTime.UtcNow;
                    // Fails once the deadline has passed, or when the program has exited and no
                    // further line arrives within 500 ms, since an exited program can only deliver
                    // output that is still buffered.
                    if (left <= TimeSpan.Zero || process.HasExited && !Monitor.Wait(lines, 500))
                    {
                        throw new TimeoutException("No line with '" + text + "' in:\n" + string.Join("\n", lines));
                    }
                    // Monitor.Wait releases the lock while it waits, so Add can append lines
                    // meanwhile.
                    Monitor.Wait(lines, left);
                }
            }
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public int WaitForExit()
        {
            // The wait is bounded to 30 seconds, and on timeout the collected output is put into
            // the error.
            if (!process.WaitForExit(30000))
            {
                throw new TimeoutException("Program did not exit:\n" + Output);
            }
            // The overload without a timeout also waits until redirected output has been drained,
            // so Output is complete when the exit code is returned.
            process.WaitForExit();
            return process.ExitCode;
        }

        public virtual void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }
}
