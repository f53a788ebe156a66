/*
 * Starts one child process with redirected UTF-8 stdin/stdout and no window. Every stdout line is
 * raised as StandardOutLineEmitted on a reader thread (a handler may block; an exception in one
 * handler does not keep the line from the others). After the last line the exit callback gets the
 * exit code. Writing to stdin is thread-safe and does nothing while no process runs.
 */
using GarmeVan.Core.Contracts;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace GarmeVan.Core
{
    public class ProcessStarter : IProcessStarter
    {
        private readonly object inputLock = new object();
        private StreamWriter standardInput;
        private int nextId;

        public event Action<string> StandardOutLineEmitted;

        public Process ChildProcess { get; private set; }

        /// <summary>Increasing message ids, unique across threads.</summary>
        public int NextId => Interlocked.Increment(ref nextId);

        public void StartProcess(string file, string args, string workingDir, Action<int> onExit)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(file, args)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = new UTF8Encoding(false),
                    WorkingDirectory = workingDir
                },
                EnableRaisingEvents = true
            };
            process.Start();
            lock (inputLock)
            {
                ChildProcess = process;
                standardInput = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)) { AutoFlush = true };
            }

            var reader = new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    EmitLine(line);
                }
                process.WaitForExit();
                lock (inputLock)
                {
                    standardInput = null;
                }
                onExit?.Invoke(process.ExitCode);
            });
            reader.IsBackground = true;
            reader.Start();
        }

        private void EmitLine(string line)
        {
            var handlers = StandardOutLineEmitted;
            if (handlers == null)
            {
                return;
            }
            foreach (Action<string> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(line);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("SKNG: Handling process output failed: " + e);
                }
            }
        }

        public void WriteLineToStandardInput(string line)
        {
            lock (inputLock)
            {
                if (standardInput == null)
                {
                    return;
                }
                try
                {
                    standardInput.WriteLine(line);
                }
                catch (IOException)
                {
                    // the process has just exited
                }
            }
        }

        /// <summary>Kills the process; the exit callback follows as on any exit.</summary>
        public void TerminatesProcess()
        {
            try
            {
                ChildProcess?.Kill();
            }
            catch (InvalidOperationException)
            {
                // already exited
            }
        }
    }
}
