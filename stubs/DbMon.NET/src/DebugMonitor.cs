/*
 * Stand-in for DbMon.NET's DebugMonitor, which captures the OutputDebugString output of every
 * process on a Windows machine. Here only the current process's Trace/Debug output can be
 * captured: Start adds a trace listener that raises OnOutputDebugString with this process's id for
 * each line written; Stop removes it.
 */
using System.Diagnostics;
using System.Text;

namespace DbMon.NET
{
    public delegate void OnOutputDebugStringHandler(int pid, string text);

    public static class DebugMonitor
    {
        private static CaptureListener listener;

        public static event OnOutputDebugStringHandler OnOutputDebugString;

        public static void Start()
        {
            if (listener != null)
            {
                return;
            }
            listener = new CaptureListener();
            Trace.Listeners.Add(listener);
        }

        public static void Stop()
        {
            if (listener == null)
            {
                return;
            }
            Trace.Listeners.Remove(listener);
            listener = null;
        }

        private class CaptureListener : TraceListener
        {
            private readonly int pid = Process.GetCurrentProcess().Id;
            private readonly StringBuilder pending = new StringBuilder();

            public override void Write(string message)
            {
                lock (pending)
                {
                    pending.Append(message);
                }
            }

            public override void WriteLine(string message)
            {
                string text;
                lock (pending)
                {
                    text = pending.Append(message).ToString();
                    pending.Clear();
                }
                OnOutputDebugString?.Invoke(pid, text);
            }
        }
    }
}
