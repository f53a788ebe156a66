/*
 * Removes the cookie database file in the cache directory, together with its "-journal" companion
 * file.
 */
using GarmeVan.Core.Contracts;
using System;
using System.IO;

namespace GarmeVan.WebView.Cache
{
   public class Cookies {
      private string cookiesPath;
      private ILog logger;

      public Cookies(string baseDir, ILog logger) {
         this.cookiesPath = Path.Combine(baseDir, "Cookies");
         this.logger = logger;
      }

      public void DeleteAllEntries() {
         try {
            if (File.Exists(this.cookiesPath)) {
               File.Delete(this.cookiesPath);
            }
            if (File.Exists(this.cookiesPath + "-journal")) {
               File.Delete(this.cookiesPath + "-journal");
            }
            this.logger.Log(LogType.Console, LogLevel.Information, "GarmeVanNG", "Cookies successfully deleted.");
         } catch (IOException) {
            /* process is locking this file */
         }
      }
   }
}
