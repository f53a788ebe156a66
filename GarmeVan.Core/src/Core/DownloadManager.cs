/*
 * Keeps the browser's downloads by id, together with the rules for them from the configuration's
 * downloads section. CreateDownload places each Download in a shared cache folder and announces it
 * through NewDownload. The Download objects then call back into OnProgressChanged and
 * OnStatusChanged, which re-raise this manager's events. Cancel resolves the CefApp command
 * channel and passes the id on. Each rule property reads the configuration file again when
 * accessed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Core
{
    /// <summary>
    /// The browser's downloads (reported by the CefApp) and the rules from the configuration's
    /// downloads section: enabled, allowedUrls (empty: all), maxSizeInBytes.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        private readonly IGarmeVanLegacyConfig config;
        private readonly IUnityContainer container;
        private readonly ConcurrentDictionary<int, Download> downloads = new ConcurrentDictionary<int, Download>();

        public event Action<IDownload> NewDownload;
        public event Action<IDownload> ProgressChanged;
        public event Action<IDownload> StatusChanged;

        public DownloadManager(IGarmeVanLegacyConfig config, IUnityContainer container)
        {
            this.config = config;
            this.container = container;
        }

        private JToken Settings
        {
            // Null when the configuration has no downloads section; callers use ?. so that every
            // rule then falls back to its default.
            get { return config.Config["downloads"]; }
        }

        public bool Enabled
        {
            // Downloads stay off unless the configuration sets enabled to true.
            get { return (bool?)Settings?["enabled"] ?? false; }
        }

        public long MaxPerDownloadSizeInBytes
        {
            get { return (long?)Settings?["maxSizeInBytes"] ?? long.MaxValue; }
        }

        public bool IsUrlForbidden(string url)
        {
            var allowedUrls = Settings?["allowedUrls"];
            return allowedUrls?.HasValues == true && !GarmeVanLegacyConfig.MatchesAny(allowedUrls, url);
        }

        public IEnumerable<IDownload> GetDownloads()
        {
            // Returns a sorted copy, so downloads added later do not disturb the caller's
            // enumeration.
            return downloads.Values.OrderBy(d => d.Id).ToList();
        }

        public IDownload GetDownload(int id)
        {
            Download download;
            return downloads.TryGetValue(id, out download) ? download : null;
        }

        /// <summary>The file lands in the download cache folder; it is written under a temporary name until complete.</summary>
        public IDownload CreateDownload(int id, string url, string mimeType, string suggestedName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRALEVIO", "GarmeVan", "cache", "downloads");
            Directory.CreateDirectory(folder);
            // Path.GetFileName keeps only the last part of the suggested name, so dir/file.txt is
            // placed as file.txt directly in the cache folder. A repeated id replaces the earlier
            // entry in the map.
            var download = new Download(this, id, url, Path.Combine(folder, Path.GetFileName(suggestedName)));
            downloads[id] = download;
            NewDownload?.Invoke(download);
            return download;
        }

        public string CreateCopyDownloadPath()
        {
            // A new random name in the temp folder on each call; Path.GetRandomFileName creates no
            // file.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        internal void OnProgressChanged(Download download)
        {
            ProgressChanged?.Invoke(download);
        }

        internal void OnStatusChanged(Download download)
        {
            StatusChanged?.Invoke(download);
        }

        internal void Cancel(int id)
        {
            // This only passes the id to the CefApp; the manager does not change the download's
            // status itself.
            container.Resolve<ICefAppCommands>().CancelDownload(id);
        }
    }
}
