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

        public override Response Invoke(Request jsonRequest, Type returnType)
        {
            Response response = InvokeLocal(jsonRequest);
            return response;
        }

        public Response Invoke(string requestString)
        {
            var request = JsonConvert.DeserializeObject<Request>(requestString);
            Response response = InvokeLocal(request);
            return response;
        }
    }
}
