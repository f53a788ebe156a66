/*
 * Decides whether a download the browser is starting may go ahead, and tells it where to write the
 * file. The reply is a JSON object holding shouldCancel and, when shouldCancel is false,
 * destination. A copy-location request skips the checks and gets a copy path without a download
 * record. Any other request must pass CheckDownloadAllowance, then gets a registered download and
 * that download's temporary path.
 */
using System;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using System.Net;

namespace GarmeVan.WebView.Messages.App
{
   /// <summary>
   /// Sent when a download starts.
   /// </summary>
   internal class RequestDownload : BaseHandler {
      private IDownloadManager downloadManager;
      private ISystemDialogs systemDialogs;
      private ILog logger;

      public RequestDownload(IUnityContainer container, CefRPCCommands commands) : base(container, commands) {
         this.downloadManager = container.Resolve<IDownloadManager>();
         this.systemDialogs = container.Resolve<ISystemDialogs>();
         this.logger = container.Resolve<ILog>();
      }

      public override void Perform(string messageId, JArray args) {
         int id = (int)args[0];
         string url = WebUtility.UrlDecode((string)args[1]);
         string mimeType = (string)args[2];
         long totalBytes = (long)args[3];
         String suggestedName = (string)args[4];
         bool copyLocationRequest = (bool)args[5];
         // Copy-location requests are never checked or canceled.
         bool shouldCancel = !copyLocationRequest && !this.CheckDownloadAllowance(url, mimeType, totalBytes);
         var response = new JObject();
         response["shouldCancel"] = shouldCancel;

         // A canceled reply carries no destination.
         if (shouldCancel) {
            this.SendResponse(messageId, response);
            return;
         }

         if (copyLocationRequest) {
            // No IDownload is created here, so later progress reports for this id find no download
            // to update.
            response["destination"] = this.downloadManager.CreateCopyDownloadPath();
         } else {
            IDownload download = this.downloadManager.CreateDownload(id, url, mimeType, suggestedName);
            response["destination"] = download.TemporaryDestination;
         }

         this.SendResponse(messageId, response);
      }

      /// <summary>
      /// Checks run in a fixed order: downloads enabled, URL allowed, size within the limit. The
      /// first failing check shows its dialog, logs the reason and returns false, so at most one
      /// dialog appears. For example, with a limit of 100 and a totalBytes of 150, the first two
      /// checks pass and DOWNLOAD_TOO_BIG is shown.
      /// </summary>
      private bool CheckDownloadAllowance(string url, string mimeType, long totalBytes) {
         // Every dialog gets the same properties: the URL, the reported size and the allowed size.
         var properties = new JObject();
         properties["url"] = url;
         properties["size"] = totalBytes;
         properties["allowedSize"] = this.downloadManager.MaxPerDownloadSizeInBytes;
         if (!this.downloadManager.Enabled) {
            this.systemDialogs.DisplayDialog(DialogType.DOWNLOADS_DISABLED, suppressable: true, properties: properties);
            this.logger.Log(LogType.Console, LogLevel.Information, "GarmeVan",
                string.Format("Downloads are disabled, download of {0} canceled.", url));
            return false;
         }

         if (this.downloadManager.IsUrlForbidden(url)) {
            this.systemDialogs.DisplayDialog(DialogType.DOWNLOAD_NOT_ALLOWED, suppressable: true, properties: properties);
            this.logger.Log(LogType.Console, LogLevel.Information, "GarmeVan",
                string.Format("Download from {0} is not allowed according to the list of allowed download urls.", url));
            return false;
         }

         if (totalBytes > this.downloadManager.MaxPerDownloadSizeInBytes) {
            this.systemDialogs.DisplayDialog(DialogType.DOWNLOAD_TOO_BIG, suppressable: true, properties: properties);
            this.logger.Log(LogType.Console, LogLevel.Information, "GarmeVan", string.Format("Download of {0} bytes from {1} is not allowed due to download size restrictions.", totalBytes, url));
            return false;
         }

         return true;
      }
   }
}
