using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.log")]
    public interface ILog
    {
        void onMessage(int callbackID);
        void debug(string facility, int type, string msg);
        void error(string facility, int type, string msg);
        void info(string facility, int type, string msg);
        void verbose(string facility, int type, string msg);
        void warn(string facility, int type, string msg);
        void shouldNotHappen(string facility, int type, string msg);
        void log(int level, string facility, int type, string msg);
    }
}
