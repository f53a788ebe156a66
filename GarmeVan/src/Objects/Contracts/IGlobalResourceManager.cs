using System;
using System.Collections.Generic;

namespace GarmeVan.Objects.Contracts
{
    public interface IGlobalResourceManager
    {
        void Add(int resourceID, IDisposable resource);

        IDisposable Get(int resourceID);

        IDisposable[] GetAll();

        IEnumerable<T> GetAll<T>() where T : IDisposable;

        bool Remove(int resourceID);

        int GetId(IDisposable resource);
    }
}
