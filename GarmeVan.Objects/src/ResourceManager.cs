/*
 * Keeps resources owned by one scope in an id-keyed dictionary. Lookups by id, by type and by
 * instance fall back to a global manager. Disposing this manager disposes only the local
 * resources.
 */
using GarmeVan.Base.Contracts;
using GarmeVan.Objects.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Objects
{

  class ResourceManager : IResourceManager
  {
    public ResourceManager(IGlobalResourceManager globalResourceManager)
    {
      this.globalResourceManager = globalResourceManager;
    }

    public void Add(int resourceID, IDisposable resource)
    {
      // Dictionary.Add throws if the id is already registered here.
      resources.Add(resourceID, resource);
    }

    public void Remove(int resourceID)
    {
      resources.Remove(resourceID);
    }

    public IDisposable Get(int resourceID)
    {
      IDisposable resource = null;
      resources.TryGetValue(resourceID, out resource);

      // A local entry wins, and the global manager is asked only when the id is absent locally.
      return resource ?? globalResourceManager.Get(resourceID);
    }

    public IEnumerable<T> GetAll<T>() where T : IDisposable
    {
      // Distinct drops a resource found both locally and globally, and ToArray snapshots the
      // result.
      return resources.Values.Where(v => v is T).Select(v => (T)v).Concat(globalResourceManager.GetAll<T>()).Distinct().ToArray();
    }

    public void Dispose()
    {
      foreach (var pair in resources.Reverse())
      {
        pair.Value.Dispose();
      }
    }

    public int GetId(IDisposable resource)
    {
      foreach (var pair in resources)
      {
        if (pair.Value == resource) return pair.Key;
      }

      return globalResourceManager.GetId(resource);
    }

    private IGlobalResourceManager globalResourceManager;
    private Dictionary<int, IDisposable> resources = new Dictionary<int, IDisposable>();
  }
}
