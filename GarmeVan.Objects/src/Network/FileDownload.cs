/*
 * Bridges the download manager to script code. The constructor subscribes to the manager's
 * new-download, progress and status events, and each event is relayed, converted to a plain
 * Download record, to the callback IDs registered for it. Three separate handle lists are kept.
 * Each list is locked both while handles are added or removed and while its event is relayed, so a
 * registration never changes a list mid-broadcast. The query and cancel methods read the manager
 * directly by download ID, and downloadDenied shows a dialog and logs an event for a refused
 * download.
 */
using System.Collections.Generic;
using System.Linq;
using GarmeVan.Objects.Contracts;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts.Network;
using ILog = GarmeVan.Core.Contracts.ILog;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Network
{
    public class FileDownload : IFileDownload
    {
        private ILog logger;
        private ISystemDialogs dialogs;

        private IDownloadManager downloadManager;
        private IObjectModel objectModel;

        /// <summary>
        /// Callback handles, one list per event. Each list object is also the lock guarding its own
        /// updates and broadcasts.
        /// </summary>
        private List<int> registerProgressChangedCallbacks = new List<int>();
        private List<int> registerStatusChangedCallbacks = new List<int>();
        private List<int> registerNewDownloadCallbacks = new List<int>();

        public FileDownload(IObjectModel objectModel, ILog logger, ISystemDialogs dialogs, IDownloadManager downloadManager)
        {
            this.objectModel = objectModel;
            this.logger = logger;
            this.dialogs = dialogs;
            this.downloadManager = downloadManager;

            // Subscription happens once, at construction and before any listener can register, so
            // early events are broadcast to an empty list.
            downloadManager.NewDownload += DownloadManager_NewDownload;
            downloadManager.ProgressChanged += DownloadManager_ProgressChanged;
            downloadManager.StatusChanged += DownloadManager_StatusChanged;
        }



        void DownloadManager_StatusChanged(IDownload download)
        {
            lock (registerStatusChangedCallbacks)
            {
                // Conversion runs under the lock. A null download converts to null and is still
                // broadcast.
                objectModel.InvokeCallback(registerStatusChangedCallbacks, false, ConvertDownload(download));
            }
        }

        void DownloadManager_ProgressChanged(IDownload download)
        {
            lock (registerProgressChangedCallbacks)
            {
                objectModel.InvokeCallback(registerProgressChangedCallbacks, false, ConvertDownload(download));
            }
        }

        void DownloadManager_NewDownload(IDownload download)
        {
            lock (registerNewDownloadCallbacks)
            {
                objectModel.InvokeCallback(registerNewDownloadCallbacks, false, ConvertDownload(download));
            }
        }


        public void downloadDenied(int reason, JObject payload)
        {
            // Every reason reads the url from the payload. An absent url becomes null, and the log
            // message is still written.
            string url = (string)payload["url"];

            // The int is cast to the enum without validation, so a value matching none of the
            // three cases shows no dialog and logs nothing.
            switch ((DownloadDeniedReason)reason)
            {
                case DownloadDeniedReason.downloadsAreDisabled:
                    this.dialogs.DisplayDialog(Core.Contracts.DialogType.DownloadNotStartedDisabled, null, false, payload);
                    this.logger.Log(LogType.Event, LogLevel.Information, "GarmeVan", $"Downloads are disabled, download of {url} canceled.");
                    break;
                case DownloadDeniedReason.downloadSizeNotAllowed:
                    this.dialogs.DisplayDialog(Core.Contracts.DialogType.DownloadSizeNotAllowed, null, false, payload);
                    // Size is read only in this case. If it is missing or not convertible to int,
                    // the cast throws after the dialog has already been shown.
                    int size = (int)payload["size"];
                    this.logger.Log(LogType.Event, LogLevel.Information, "GarmeVan", $"Download of {size} bytes from {url} is not allowed due to download size restrictions.");
                    break;
                case DownloadDeniedReason.downloadSourceNotAllowed:
                    this.dialogs.DisplayDialog(Core.Contracts.DialogType.DownloadNotAllowed, null, false, payload);
                    this.logger.Log(LogType.Event, LogLevel.Information, "GarmeVan", $"Download from {url} is not allowed according to the list of allowed download urls.");
                    break;
            }
        }

        public void registerProgressChangedListener(int handle)
        {
            lock (registerProgressChangedCallbacks)
            {
                // Duplicates are not rejected, so registering the same handle twice stores it
                // twice.
                registerProgressChangedCallbacks.Add(handle);
            }
        }

        public void unregisterProgressChangedListener(int handle)
        {
            lock (registerProgressChangedCallbacks)
            {
                // List.Remove drops only the first occurrence, so a handle added twice needs two
                // unregister calls. An unknown handle is ignored.
                registerProgressChangedCallbacks.Remove(handle);
            }
        }

        public void registerStatusChangedListener(int handle)
        {
            lock (registerStatusChangedCallbacks)
            {
                registerStatusChangedCallbacks.Add(handle);
            }
        }

        public void unregisterStatusChangedListener(int handle)
        {
            lock (registerStatusChangedCallbacks)
            {
                registerStatusChangedCallbacks.Remove(handle);
            }
        }

        public void registerNewDownloadListener(int handle)
        {
            lock (registerNewDownloadCallbacks)
            {
                registerNewDownloadCallbacks.Add(handle);
            }
        }

        public void unregisterNewDownloadListener(int handle)
        {
            lock (registerNewDownloadCallbacks)
            {
                registerNewDownloadCallbacks.Remove(handle);
            }
        }


        public Download[] getDownloads()
        {
            // Each IDownload becomes a detached Download snapshot, so later progress is not
            // reflected in the returned array.
            return downloadManager.GetDownloads().Select(download => ConvertDownload(download)).ToArray();
        }

        public Download getDownloadItem(int id)
        {
            // When GetDownload returns null for an unknown ID, ConvertDownload's null check makes
            // this return null.
            return ConvertDownload(downloadManager.GetDownload(id));
        }

        public void cancelDownload(int id)
        {
            var download = downloadManager.GetDownload(id);
            // Unknown IDs are ignored silently rather than reported.
            if(download == null)
            {
                return;
            }

            download.Cancel();
        }

        /// <summary>
        /// Copies the seven fields scripts see into a new Download. Null in gives null out, which
        /// lets lookups and event relays pass missing downloads through.
        /// </summary>
        private static Download ConvertDownload(IDownload download)
        {
            if (download == null)
            {
                return null;
            }

            return new Download
            {
                id = download.Id,
                lengthBytes = download.TotalBytes,
                downloadedBytes = download.ReceivedBytes,
                status = download.Status,
                url = download.Url,
                destinationPath = download.Destination,
                modifiedDateTicks = download.ModifiedDateTicks
            };
        }
    }
}
