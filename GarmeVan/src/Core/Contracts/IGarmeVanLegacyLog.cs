/*
 * Logs through the legacy host with type, level, facility and text, like ILog.
 */
namespace GarmeVan.Core.Contracts
{
    public interface IGarmeVanLegacyLog
    {
        void Log(LogType type, LogLevel level, string facility, string text);
    }
}
