using System;
using System.Collections.Generic;

namespace GarmeVan.Objects.Contracts
{
    public interface IJsonRpcDispatcher
    {
        void AddTypes(IEnumerable<Type> types);

        string Dispatch(string jsonRpcString);
    }
}
