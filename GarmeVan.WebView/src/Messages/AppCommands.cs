/*
 * Application-level command channel to the Chromium process. It binds the application method names
 * that process may call to their handlers. It also lets the host ask the process to create an
 * empty view or cancel a download. Every outgoing line carries the app-command prefix.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView.Messages
{
    class AppCommands : CefRPCCommands, ICefAppCommands
    {
        public AppCommands(IUnityContainer container, IProcessStarter cefProcess, IApplicationConfig appConfig)
            : base(container, cefProcess)
        {
            // Read once here and passed to the geolocation handler, so the value in force at
            // construction applies for this object's lifetime; it defaults to false when the key
            // is missing.
            var allowGeoLocationRequests = appConfig.Get("app.config.allowGeoLocationRequests", false);

            // Dictionary.Add throws on a duplicate name, so none of these may be "cancelRequest",
            // which the base class has already registered.
            this.MessageHandlers.Add(
                "getString",
                new App.GetString(container, this));
            this.MessageHandlers.Add(
                "mustApplyObjectModel",
                new App.MustApplyObjectModel(container, this));
            this.MessageHandlers.Add(
                "editableNodeFocusChanged",
                new App.EditableNodeFocusChanged(container, this));
            this.MessageHandlers.Add(
                "requestDownload",
                new App.RequestDownload(container, this));
            this.MessageHandlers.Add(
                "copyImageToClipboard",
                new App.CopyImageToClipboard(container, this));
            this.MessageHandlers.Add(
                "reportDownloadUpdate",
                new App.ReportDownloadUpdate(container, this));
            this.MessageHandlers.Add(
                "requestGeoLocation",
                new App.RequestGeoLocation(container, this, allowGeoLocationRequests));
        }

        /// <summary>
        /// Blocks until the reply arrives. Returns -1 when the reply carries an error or no result,
        /// or when this object is already disposed.
        /// </summary>
        public int CreateView()
        {
            return ExecuteMethod("createEmptyView", -1, new JToken[0]);
        }

        public void CancelDownload(int downloadId)
        {
            this.ExecuteMethodIgnoreResult("cancelDownload", downloadId);
        }

        protected override string MessagePrefix
        {
            get
            {
                return WebViewMessageHandler.rpcCefAppCommandPrefix;
            }
        }
    }
}
