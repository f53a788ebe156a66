/*
 * Sends app-control requests to the root app and hands back its reply. Each request is a JSON
 * object holding a method name and a positional params array, prefixed with a fixed tag and
 * carried by the root's blocking request and response call.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace GarmeVan.Objects
{
    public class Apps : IApps
    {
        private IRoot root;

        public Apps(IRoot root, IAppInfo appConfig)
        {
            this.root = root;
        }

        public String sendMessage(int id, String message)
        {
            JObject bpJson = new JObject();
            bpJson["method"] = "apps.sendToApp";
            JArray bpParams = new JArray();

            bpParams.Add(id);
            bpParams.Add(message);

            bpJson["params"] = bpParams;

            // Returns the root's reply line without parsing it.
            return this.root.sendMessage("FD24BB4C0:" + JsonConvert.SerializeObject(bpJson));
        }

        public int startApp(String appName, JObject appDescription)
        {
            JObject bpJson = new JObject();
            bpJson["method"] = "apps.launch";
            JArray bpParams = new JArray();

            bpParams.Add(appName);
            bpParams.Add(appDescription);

            bpJson["params"] = bpParams;

            var response = root.sendMessage("FD24BB4C0:" + JsonConvert.SerializeObject(bpJson));

            // The reply must be a JSON object whose result converts to an int; otherwise the parse
            // or the cast throws.
            return (int)JObject.Parse(response)["result"];
        }
    }
}
