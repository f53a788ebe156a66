/*
 * Applies a progress report from the browser to a known download: its modified time, received and
 * total bytes, and status.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using System;

namespace GarmeVan.WebView.Messages.App
{
   internal class ReportDownloadUpdate : BaseHandler {
      private IDownloadManager downloadManager;

      public ReportDownloadUpdate(IUnityContainer container, CefRPCCommands commands) : base(container, commands) {
         this.downloadManager = container.Resolve<IDownloadManager>();
      }

      public override void Perform(string messageId, JArray args) {
         int id = (int)args[0];
         long receivedBytes = (long)args[1];
         long totalBytes = (long)args[2];
         // The status arrives as an integer and is cast straight to the enum without range
         // checking.
         DownloadStatus status = (DownloadStatus)(int)args[3];
         var download = this.downloadManager.GetDownload(id);

         // An unknown id changes nothing, but the response is still sent so the caller is not left
         // waiting.
         if (download != null) {
            download.ModifiedDateTicks = DateTime.UtcNow.Ticks;
            // In an unchecked context these casts keep only the low 32 bits, so sizes of 4 GiB or
            // more wrap.
            download.ReceivedBytes = (uint)receivedBytes;
            download.TotalBytes = (uint)totalBytes;
            download.Status = status;
         }

         SendResponse(messageId, null);
      }
   }
}
