using Dralevio.JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.invoke")]
    public interface IInvoke
    {
        void invokeCallbacks(int targetId, int[] ids, JArray parameters);
    }
}
