using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts.SiteRemote
{
    [RPCInterface("system.siteRemote.blackboard")]
    public interface IBlackboard
    {
        BlackboardEntry[] getAll(string keyPrefix);
        void set(string key, string jsonValue, string valueType);
        void set(string key, object value);
        void remove(string key);
    }
}
