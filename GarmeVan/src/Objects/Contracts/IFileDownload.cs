/*
 * RPC interface system.network.fileDownload: list downloads, fetch or cancel one by id, and
 * register or unregister listeners for new downloads, progress and status by handle.
 */
using Dralevio.JsonRPC;
using GarmeVan.Objects.Contracts.Network;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.network.fileDownload")]
    public interface IFileDownload
    {
        /// <summary>
        /// Reports a refused download with a numeric reason and a JSON payload.
        /// </summary>
        void downloadDenied(int reason, JObject payload);
        void registerProgressChangedListener(int handle);
        void unregisterProgressChangedListener(int handle);
        void registerStatusChangedListener(int handle);
        void unregisterStatusChangedListener(int handle);
        void registerNewDownloadListener(int handle);
        void unregisterNewDownloadListener(int handle);
        Download[] getDownloads();
        Download getDownloadItem(int id);
        void cancelDownload(int id);
    }
}
