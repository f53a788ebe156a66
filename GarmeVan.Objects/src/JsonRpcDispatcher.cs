/*
 * Routes JSON-RPC request strings to service objects. At construction it scans this assembly's
 * exported types. For each type, AddTypes registers the first interface that carries the RPC
 * interface attribute, with an instance resolved from the Unity container. Dispatch then passes a
 * request to the RPC host and serializes its response.
 */
using Microsoft.Practices.Unity;
using Dralevio.JsonRPC;
using GarmeVan.Objects.Contracts;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;

namespace GarmeVan.Objects
{
    public class JsonRpcDispatcher : IJsonRpcDispatcher
    {
        private LocalRPCHost host;
        private IUnityContainer container;

        public JsonRpcDispatcher(IUnityContainer container)
        {
            this.host = new LocalRPCHost();

            this.container = container;

            var types = this.GetType().Assembly.GetExportedTypes();

            this.AddTypes(types);
        }

        public void AddTypes(IEnumerable<Type> types)
        {
            var interfaceTypes = types
                .Select(t => t.GetInterfaces().FirstOrDefault(itype => itype.GetCustomAttribute<RPCInterfaceAttribute>() != null))
                .Where(iType => iType != null);

            foreach (var interfaceType in interfaceTypes)
            {
                if (interfaceType != null)
                {
                    // Resolution happens at registration time, so each such interface must already
                    // be set up in the container.
                    this.host.RegisterInterface(interfaceType, this.container.Resolve(interfaceType));
                }
            }
        }

        public string Dispatch(string jsonRpcString)
        {
            var response = this.host.Invoke(jsonRpcString);

            return this.host.ToJsonString(response);
        }
    }
}
