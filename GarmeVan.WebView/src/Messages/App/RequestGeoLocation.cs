/*
 * Reports the machine's last known location to the page. When enabled, a GeoCoordinateWatcher is
 * started, and each time its status becomes Ready the current position is stored. Perform
 * serializes the stored value under the same lock, so the JSON keys are the field names. If
 * location requests are not allowed, no watcher exists and every reply has locationIsUnknown true
 * and zero coordinates.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Device.Location;

namespace GarmeVan.WebView.Messages.App
{
   internal class RequestGeoLocation : BaseHandler, IDisposable {

      public class GeoPositionData {
         public double longitude;
         public double latitude;
         public double accuracy;
         /// <summary>
         /// Defaults to true, so a new, empty instance always means "no location".
         /// </summary>
         public bool locationIsUnknown = true;
      }

      private GeoCoordinateWatcher watcher;
      private GeoPositionData LastGeoPositionData = new GeoPositionData();
      private object syncRoot = new object();

      public RequestGeoLocation(IUnityContainer container, CefRPCCommands commands, bool allowGeoLocationRequests) : base(container, commands) {
         if (!allowGeoLocationRequests) {
            // Leaves watcher null. Dispose checks for this.
            return;
         }
         this.watcher = new GeoCoordinateWatcher();
         this.watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(this.Watcher_StatusChanged);
         // The argument is GeoCoordinateWatcher's suppressPermissionPrompt flag.
         this.watcher.Start(true);
      }
      public override void Perform(string messageId, JArray args) {
         lock (this.syncRoot) {
            SendResponse(messageId, JObject.FromObject(this.LastGeoPositionData));
         }
      }

      /// <summary>
      /// Only status changes update the data. Position changes that come while the status stays
      /// Ready do not update it.
      /// </summary>
      private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e) {
         if (e.Status == GeoPositionStatus.Ready) {
            lock (this.syncRoot) {
               if (this.watcher.Position.Location.IsUnknown) {
                  this.LastGeoPositionData = new GeoPositionData();
                  return;
               }
               GeoCoordinate location = this.watcher.Position.Location;

               // The accuracy is the larger of the two accuracies, and NaN values are ignored. For
               // example, horizontal 30 with vertical NaN gives 30, horizontal NaN with vertical
               // 50 gives 50, and both NaN gives 0.
               double accuracy = 0;
               if (!double.IsNaN(location.HorizontalAccuracy)) {
                  accuracy = location.HorizontalAccuracy;
               }
               if (!double.IsNaN(location.VerticalAccuracy)) {
                  accuracy = Math.Max(accuracy, location.VerticalAccuracy);
               }

               LastGeoPositionData = new GeoPositionData() { longitude = location.Longitude, latitude = location.Latitude, accuracy = accuracy, locationIsUnknown = false };
            }
         }
      }

      public void Dispose() {
         lock (this.syncRoot) {
            if (this.watcher != null) {
               this.watcher.Dispose();
            }
         }
      }
   }
}
