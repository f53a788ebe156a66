/*
 * Writes log entries; the Message event carries entries in LogMessageEventHandler's form.
 */
namespace GarmeVan.Core.Contracts
{
    public interface ILog
    {
        event LogMessageEventHandler Message;

        void Log(LogType type, LogLevel level, string facility, string text);
    }
}
