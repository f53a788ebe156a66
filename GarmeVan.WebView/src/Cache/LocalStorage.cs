/*
 * Clears the "Local Storage" folder under a base directory with one recursive delete. It logs 1
 * when the delete succeeds and 0 when any exception is caught. The constructor only combines the
 * path and stores its arguments, so nothing touches the disk until DeleteAllEntries runs.
 */
using System;
using System.IO;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebView.Cache
{
    public class LocalStorage
    {
        private string localStoragePath;
        private IDebugConsoleOutput debugOut;
        private ILog logger;

        public LocalStorage(string baseDir, IDebugConsoleOutput debugOut, ILog logger)
        {
            this.localStoragePath = Path.Combine(baseDir, "Local Storage");
            this.debugOut = debugOut;
            this.logger = logger;
        }

        public void DeleteAllEntries()
        {
            try
            {
                // The recursive flag removes the folder and all of its contents in one call. A
                // missing path throws an exception, which the catch turns into the count 0.
                Directory.Delete(this.localStoragePath, true);
                logger.Log(LogType.FileAndDatabase, LogLevel.Information, "GarmeVanNG", String.Format("{0} LocalStorage entries successfully deleted.", 1));
            }
            catch
            {
                logger.Log(LogType.FileAndDatabase, LogLevel.Information, "GarmeVanNG", String.Format("{0} LocalStorage entries successfully deleted.", 0));
            }
        }
    }
}
