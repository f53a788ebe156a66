/*
 * Runs JSON-RPC requests in process by handing them straight to the base class's InvokeLocal,
 * accepting either a Request object or its JSON text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dralevio.JsonRPC
{
    public class LocalRPCHost : RPCHostBase
    {
        public LocalRPCHost(IEnumerable<Type> knownTypes = null)
            : base(false, knownTypes)
        {
        }

        /// <summary>
        /// returnType is not used.
        /// </summary>
        public override Response Invoke(Request jsonRequest, Type returnType)
        {
            return InvokeLocal(jsonRequest);
        }

        public Response Invoke(string requestString)
        {
            var request = JsonConvert.DeserializeObject<Request>(requestString);
            return InvokeLocal(request);
        }
    }
}
