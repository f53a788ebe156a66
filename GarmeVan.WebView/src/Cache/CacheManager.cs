/*
 * Clears the browser cache stores chosen by a CacheType flag combination. The authentication
 * manager is injected. The web-database, cookie, local-storage and IndexedDB stores are built over
 * the one cache path.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts.Cache;

namespace GarmeVan.WebView.Cache
{
   public class CacheManager : ICacheManager {

      private WebDB webDB;
      private LocalStorage localStorage;
      private IndexedDB indexedDB;
      private Cookies cookies;
      private IAuthenticationManager authenticationManager;

      public CacheManager(IAuthenticationManager authManager, IDebugConsoleOutput debugOut, string cachePath, ILog logger) {
         this.webDB = new WebDB(cachePath, logger);
         this.cookies = new Cookies(cachePath, logger);
         this.localStorage = new LocalStorage(cachePath, debugOut, logger);
         this.indexedDB = new IndexedDB(cachePath, logger);
         this.authenticationManager = authManager;
      }

      /// <summary>
      /// Each flag is tested on its own, so several stores can be cleared in one call. For example,
      /// Cookies | WebDB clears only the cookie file and the web database, in that order.
      /// </summary>
      public void DeleteCache(CacheType types) {
         if ((types & CacheType.Cookies) != 0) {
            this.cookies.DeleteAllEntries();
         }

         if ((types & CacheType.Authentication) != 0) {
            this.authenticationManager.DeleteAllEntries();
         }

         if ((types & CacheType.LocalStorage) != 0) {
            this.localStorage.DeleteAllEntries();
         }

         if ((types & CacheType.IndexedDB) != 0) {
            this.indexedDB.DeleteAllEntries();
         }

         if ((types & CacheType.WebDB) != 0) {
            this.webDB.DeleteAllEntries();
         }
      }
   }
}
