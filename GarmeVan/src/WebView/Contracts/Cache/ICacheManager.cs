using System;

namespace GarmeVan.WebView.Contracts.Cache
{
    /// <summary>
    /// Manages caches (e.g. web database, local storage, indexeddb, authentication data)
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// Deletes all kinds of caches.
        /// </summary>
        /// <param name="types">CacheTypes, that should be deleted.</param>
        void DeleteCache(CacheType types);
    }

    /// <summary>
    /// Types of caches for the given browser engine
    /// </summary>
    [Flags]
    public enum CacheType
    {
        None = 0,
        WebDB = 1,
        LocalStorage = 1<<1,
        IndexedDB = 1<<2,
        Authentication = 1<<3,
        Cookies = 1<<4,
        TempFiles = 1<<5,
        
        All = ~0
    }
}
