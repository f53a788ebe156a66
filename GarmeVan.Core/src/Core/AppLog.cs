/*
 * The program's log: each entry goes as a debug line (SKNG: prefix, which the launcher writes to
 * its log file) and is raised as Message with a running sequence number.
 */
using GarmeVan.Core.Contracts;
using System;
using System.Threading;

namespace GarmeVan.Core
{
    public class AppLog : ILog
    {
        private readonly IDebugConsoleOutput debug;
        private int sequenceNo;

        public event LogMessageEventHandler Message;

        public AppLog(IDebugConsoleOutput debug)
        {
            this.debug = debug;
        }

        public void Log(LogType type, LogLevel level, string facility, string text)
        {
            debug.WriteLine($"{type} {level} {facility}: {text}");
            var now = DateTime.Now;
            Message?.Invoke(Interlocked.Increment(ref sequenceNo), now, (short)TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes,
                (short)type, (short)level, facility, text);
        }
    }
}
