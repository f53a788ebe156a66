/*
 * Download registry: CreateDownload makes a download for an id, GetDownload and GetDownloads look
 * them up, and three events report new downloads, progress and status changes.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Core.Contracts
{
    public interface IDownloadManager
    {
        event Action<IDownload> NewDownload;

        event Action<IDownload> ProgressChanged;

        event Action<IDownload> StatusChanged;

        bool Enabled { get; }

        long MaxPerDownloadSizeInBytes { get; }

        /// <summary>
        /// True means a download from this URL is refused.
        /// </summary>
        bool IsUrlForbidden(string url);

        IEnumerable<IDownload> GetDownloads();

        IDownload GetDownload(int id);

        IDownload CreateDownload(int id, string url, string mimeType, string suggestedName);

        string CreateCopyDownloadPath();
    }
}
