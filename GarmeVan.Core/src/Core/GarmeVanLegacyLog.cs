/*
 * Forwards log entries to the host's Log method on the COM thread, passing type and level as their
 * integer values; without a host the entries are dropped.
 */
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>The host's navigation log.</summary>
    public class GarmeVanLegacyLog : IGarmeVanLegacyLog
    {
        private readonly IGarmeVanLegacy legacy;

        public GarmeVanLegacyLog(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public void Log(LogType type, LogLevel level, string facility, string text)
        {
            legacy.Tell(o => o.Log((int)type, (int)level, facility, text));
        }
    }
}
