/*
 * Captures the screen to a file for a script and reports the result through a callback. Optional
 * settings give the target width and height, the quality percent and the file type. Each setting
 * falls back to a default when it is missing or null. The core screenshot service does the
 * capture. The object model then calls callbackId with no arguments on success, or with the
 * exception text on failure.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.Objects.Contracts;
using System;
using System.Drawing.Imaging;

namespace GarmeVan.Objects.System
{
    public class ScreenShot : GarmeVan.Objects.Contracts.IScreenShot
    {
        private GarmeVan.Core.Contracts.IScreenShot screenShot = null;
        private IObjectModel objectModel;

        public ScreenShot(GarmeVan.Core.Contracts.IScreenShot screenShot, IObjectModel objectModel)
        {
            this.screenShot = screenShot;
            this.objectModel = objectModel;
        }

        public void captureScreen(string filePath, JObject settings, int callbackId)
        {
            // A width or height of 0 is passed when the setting is absent.
            int targetWidth = ValueOrDefault(settings, "targetWidth", 0);
            int targetHeight = ValueOrDefault(settings, "targetHeight", 0);
            // The percent becomes a fraction, so 80 gives 0.8. A missing value gives 100 / 100f =
            // 1.0. The division is floating point because of the f suffix.
            float qualityPercentage = ValueOrDefault(settings, "qualityPercentage", 100) / 100f;
            string targetType = ValueOrDefault(settings, "targetType", "png");


            try
            {
                // Enum.Parse ignores case here. An unknown type name throws and is reported
                // through the callback in the same way as a capture failure.
                this.screenShot.Capture(filePath, (ScreenShotFileType)Enum.Parse(typeof(ScreenShotFileType), targetType, true), targetWidth, targetHeight, qualityPercentage);
                this.objectModel.InvokeCallback(callbackId);
            }
            catch (Exception ex)
            {
                // The failure callback carries one argument, the full exception text, while the
                // success callback carries none.
                this.objectModel.InvokeCallback(callbackId, ex.ToString());
            }
        }

        /// <summary>
        /// A null settings object, a missing key, or a JSON null or undefined value all give
        /// defaultValue.
        /// </summary>
        private static T ValueOrDefault<T>(JObject settings, string parameter, T defaultValue)
        {
            if (settings == null)
            {
                return defaultValue;
            }

            var jToken = settings[parameter];
            if (jToken == null || jToken.Type == JTokenType.Null || jToken.Type == JTokenType.Undefined)
            {
                return defaultValue;
            }
            // A token that cannot convert to T, such as text for targetWidth, throws. The reads in
            // captureScreen happen before its try block, so that exception reaches the caller
            // instead of the callback.
            return jToken.Value<T>();
        }
    }
}
