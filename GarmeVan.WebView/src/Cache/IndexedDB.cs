/*
 * Deletes the IndexedDB folder under the given base directory, including everything inside it. It
 * logs a count of 1 if the delete succeeds. It logs 0 if any exception is caught.
 */
using System;
using System.IO;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebView.Cache
{
    public class IndexedDB
    {
        private string indexedDbPath;
        private ILog logger;

        public IndexedDB(string baseDir, ILog logger)
        {
            this.indexedDbPath = Path.Combine(baseDir, "IndexedDB");
            this.logger = logger;
        }
        public void DeleteAllEntries()
        {
            try
            {
                Directory.Delete(this.indexedDbPath, true);
                logger.Log(LogType.FileAndDatabase, LogLevel.Information, "GarmeVanNG", String.Format("{0} IndexDB entries successfully deleted.", 1));
            }
            catch
            {
                // Any failure is handled by the catch, for example a missing folder or a locked
                // file. Each failure is logged at Information level with the count 0.
                logger.Log(LogType.FileAndDatabase, LogLevel.Information, "GarmeVanNG", String.Format("{0} IndexDB entries successfully deleted.", 0));
            }
        }
    }
}
