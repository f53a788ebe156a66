/*
 * Keeps disposable resources under integer IDs so they can be fetched by ID, filtered by type,
 * looked up in reverse and disposed together.
 */
using System;
using System.Collections.Generic;
using GarmeVan.Objects.Contracts;
using System.Linq;

namespace GarmeVan.Objects
{
    class GlobalResourceManager : IGlobalResourceManager, IDisposable
    {
        private Dictionary<int, IDisposable> resources = new Dictionary<int, IDisposable>();

        public GlobalResourceManager()
        {

        }

        /// <summary>
        /// Dictionary.Add throws if the ID is already taken, so an ID must be removed before it is
        /// reused.
        /// </summary>
        public void Add(int resourceID, IDisposable resource)
        {
            this.resources.Add(resourceID, resource);
        }

        public IDisposable Get(int resourceID)
        {
            IDisposable resource = null;

            // An unknown ID leaves resource as null, and null is returned.
            this.resources.TryGetValue(resourceID, out resource);

            return resource;
        }

        public IDisposable[] GetAll()
        {
            return this.resources.Values.ToArray();
        }

        public void Dispose()
        {
            // Looping over a snapshot lets a resource's Dispose remove entries without breaking
            // the loop. The key check skips entries that earlier disposals removed.
            foreach(var pair in this.resources.ToArray())
            {
                if (this.resources.ContainsKey(pair.Key))
                {
                    pair.Value.Dispose();
                }
            }
        }

        public IEnumerable<T> GetAll<T>() where T : IDisposable
        {
            return this.resources.Values.Where(v => v is T).Select(v => (T)v).ToArray();
        }

        public bool Remove(int resourceID)
        {
            return this.resources.Remove(resourceID);
        }

        /// <summary>
        /// Compares by reference and returns -1 when the resource is not stored.
        /// </summary>
        public int GetId(IDisposable resource)
        {
            foreach (var pair in this.resources)
            {
                if(pair.Value == resource)
                {
                    return pair.Key;
                }
            }

            return -1;
        }
    }
}
