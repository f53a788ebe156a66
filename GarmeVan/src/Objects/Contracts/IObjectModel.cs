using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;

namespace GarmeVan.Objects.Contracts
{
    public interface IObjectModel : IDisposable
    {
        Action<int, object[]> CallbackEventHandler { get; set; }

        void registerInContainer(IUnityContainer container, int id);

        void InvokeCallback(int callbackId, params object[] args);

        void InvokeCallback(IEnumerable<int> callbackIds, bool async, params object[] args);
    }
}
