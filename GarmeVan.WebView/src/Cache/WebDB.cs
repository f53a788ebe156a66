/*
 * Removes Web SQL data from a browser cache folder. It deletes an origin's rows from Databases.db
 * and also that origin's folder. The available sites are found by listing the folders and
 * unmangling their names. DeleteAllEntries feeds that list back into DeleteEntries, which logs how
 * many origin folders it removed.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.IO;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebView.Cache
{
    public class WebDB
    {
        private string databasesPath;
        private string databasesDbPath;
        private ILog logger;

        public WebDB(string baseDir, ILog logger)
        {
            this.databasesPath = Path.Combine(baseDir, "databases");
            this.databasesDbPath = Path.Combine(this.databasesPath, "Databases.db");
            this.logger = logger;
        }

        /// <summary>
        /// Each read rescans the disk, so the result reflects the current folders.
        /// </summary>
        public string[] AvailableWebSites { get { return this.FindAvailableUris(); } }

        public void DeleteAllEntries()
        {
            this.DeleteEntries(this.AvailableWebSites);
        }

        public void DeleteEntries(params string[] uris)
        {
            var deletedUrisCount = 0;

            // If the list is null or empty, or the database file is absent, nothing is deleted.
            // The count 0 is still logged.
            if (uris != null && uris.Length != 0 && File.Exists(this.databasesDbPath))
            {
                using (var connection = new SQLiteConnection(String.Format("data source={0};Version=3;", this.databasesDbPath)))
                {
                    connection.Open();
                    // A single connection serves every origin in the list.
                    foreach (var uri in uris)
                        deletedUrisCount += this.DeleteEntry(connection, uri);
                    connection.Close();
                }
            }
            logger.Log(LogType.FileAndDatabase, LogLevel.Information, "GarmeVanNG", String.Format("{0} WebDB entries successfully deleted.", deletedUrisCount));
        }

        private int DeleteEntry(SQLiteConnection connection, string entry)
        {
            // Stored origins and folder names use the mangled form, so the input must be converted
            // before it is matched.
            var origin = ChromiumNameMangling.GetMangledOrigin(entry);

            using (var command = new SQLiteCommand(String.Format("DELETE FROM Databases WHERE origin = @origin;"), connection))
            {
                command.Parameters.Add(new SQLiteParameter("@origin", origin));
                command.ExecuteNonQuery();
            }

            var dataBaseOriginPath = Path.Combine(this.databasesPath, origin);
            int deletedUri = 0;
            // Only a removed folder counts. An origin that has database rows but no folder returns
            // 0, even though its rows were deleted.
            if (Directory.Exists(dataBaseOriginPath))
            {
                deletedUri = 1;
                Directory.Delete(dataBaseOriginPath, true);
            }
            return deletedUri;
        }

        private string[] FindAvailableUris()
        {
            // A missing folder gives an empty array rather than an exception.
            if (!Directory.Exists(this.databasesPath))
                return new string[0];

            return Directory.EnumerateDirectories(this.databasesPath)
                            .Select(path => Path.GetFileName(path))
                            .Select(file => ChromiumNameMangling.GetUnmangledOrigin(file))
                            .ToArray();
        }
    }
}
