/*
 * Stand-in for the one legacy host that serves every process: its shared state and its events go
 * through an events file beside the settings (GarmeVan.LegacyHost.events), one JSON array a line,
 * e.g. ["screenSaver",true] or ["deviceData","scanner","4006381333931"]. Every host object appends
 * what it changes and applies each line that any of them, or a tester, appends: at its start
 * silently (the state so far), afterwards raising the host's events in its own process, in order
 * and outside its lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.LegacyHost
{
    public class HostEvents
    {
        private readonly string path;
        private readonly Action<JArray, bool> apply;
        private readonly Queue<Action> raised = new Queue<Action>();
        private readonly Timer watcher;
        private long offset;
        private bool raising;

        /// <param name="apply">Applies a line; true while reading the lines written before this start.</param>
        public HostEvents(string path, Action<JArray, bool> apply)
        {
            this.path = path;
            this.apply = apply;
            Read(true);
            watcher = new Timer(state => Read(false), null, 100, 100);
        }

        public void Post(params object[] values)
        {
            lock (this)
            {
                File.AppendAllText(path, new JArray(values).ToString(Formatting.None) + "\n");
            }
            Read(false);
        }

        /// <summary>Raises a host event once the lines read so far are applied (call while applying).</summary>
        public void Raise(Action hostEvent)
        {
            raised.Enqueue(hostEvent);
        }

        private void Read(bool atStart)
        {
            lock (this)
            {
                FileStream file;
                try
                {
                    file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                }
                catch (IOException)
                {
                    return; // its folder is gone
                }
                using (file)
                {
                    if (file.Length < offset)
                    {
                        offset = 0;
                    }
                    file.Position = offset;
                    string text = new StreamReader(file, Encoding.UTF8).ReadToEnd();
                    text = text.Substring(0, text.LastIndexOf('\n') + 1);
                    offset += Encoding.UTF8.GetByteCount(text);
                    foreach (string line in text.Split('\n'))
                    {
                        try
                        {
                            if (line.Trim().Length > 0)
                            {
                                apply(JArray.Parse(line), atStart);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("LegacyHost: event line '" + line + "' not taken: " + e.Message);
                        }
                    }
                }
                if (raising)
                {
                    return;
                }
                raising = true;
            }

            while (true)
            {
                Action next;
                lock (this)
                {
                    if (raised.Count == 0)
                    {
                        raising = false;
                        return;
                    }
                    next = raised.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("LegacyHost: event handler failed: " + e);
                }
            }
        }
    }
}
