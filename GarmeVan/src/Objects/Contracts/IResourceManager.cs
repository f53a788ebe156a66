using System;
using System.Collections.Generic;

namespace GarmeVan.Objects.Contracts
{
    public interface IResourceManager : IDisposable
    {
        void Add(int resourceID, IDisposable resource);

        void Remove(int resourceID);

        IDisposable Get(int resourceID);

        IEnumerable<T> GetAll<T>() where T : IDisposable;

        int GetId(IDisposable resource);
    }
}
