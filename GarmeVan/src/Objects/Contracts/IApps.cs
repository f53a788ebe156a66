/*
 * RPC interface system.apps: startApp launches an app from a JSON description and returns an int;
 * sendMessage targets an id.
 */
using Dralevio.JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.apps")]
    public interface IApps
    {
        string sendMessage(int id, string message);
        int startApp(string appName, JObject appDescription);
    }
}
