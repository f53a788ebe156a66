/*
 * Command channel for one Chromium view. Every method name the process may send about this view is
 * bound to a handler built around the same ChromiumWebView. Every outgoing line is tagged with the
 * view prefix followed by this view's id. One SurfRestrictions instance is resolved per
 * ViewCommands and passed to the four handlers that take it, so they all consult the same object.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Messages.View;

namespace GarmeVan.WebView.Messages
{
    class ViewCommands : CefRPCCommands
    {
        private ChromiumWebView webView;
        private SurfRestrictions surfRestrictions;

        public ViewCommands(IUnityContainer container, IProcessStarter cefProcess, ChromiumWebView webView)
            : base(container, cefProcess)
        {
            // Resolved before any handler is built, because four of the constructors below receive
            // it.
            surfRestrictions = container.Resolve<SurfRestrictions>();
            this.webView = webView;
            // Add throws on a duplicate name, and "cancelRequest" is already present from the base
            // class, so no entry below may reuse either.
            MessageHandlers.Add(
                "beforeBrowse",
                new BeforeBrowse(container, this, webView, surfRestrictions));
            MessageHandlers.Add(
                "contextReleased",
                new ContextReleased(container, this, webView));
            MessageHandlers.Add(
                "loadStart",
                new LoadStart(container, this, webView));
            MessageHandlers.Add(
                "loadError",
                new LoadError(container, this, webView));
            MessageHandlers.Add(
                "loadEnd",
                new LoadEnd(container, this, webView, surfRestrictions));
            MessageHandlers.Add(
                "loadingStateChange",
                new LoadingStateChange(container, this, webView));
            MessageHandlers.Add(
                "requestAuthCredentials",
                new RequestAuthCredentials(container, this, webView));
            MessageHandlers.Add(
                "requestQuota",
                new RequestQuota(container, this, webView));
            MessageHandlers.Add(
                "closed",
                new Closed(container, this, webView));
            MessageHandlers.Add(
                "getString",
                new GetString(container, this, webView));
            MessageHandlers.Add(
                "displayDialog",
                new DisplayDialog(container, this, webView));
            MessageHandlers.Add(
                "titleChanged",
                new TitleChanged(container, this, webView));
            MessageHandlers.Add(
                "faviconURLChange",
                new FaviconURLChange(container, this, webView));
            MessageHandlers.Add(
                "gotFocus",
                new GotFocus(container, this, webView));
            MessageHandlers.Add(
                "fullscreenChanged",
                new FullscreenChanged(container, this, webView));
            MessageHandlers.Add(
                "activated",
                new Activated(container, this, webView));
            MessageHandlers.Add(
                "deactivated",
                new Deactivated(container, this, webView));
            MessageHandlers.Add(
                "checkMustCancelRequest",
                new CheckMustCancelRequest(container, this, webView, surfRestrictions));
            MessageHandlers.Add(
                "popupViewCreated",
                new PopupViewCreated(container, this, webView));
            MessageHandlers.Add(
                "fileUploadRequest",
                new FileUploadRequest(container, this, webView));
            MessageHandlers.Add(
                "certificateError",
                new CertificateError(container, this, webView));
            MessageHandlers.Add(
                "printRequest",
                new PrintRequest(container, this, webView));
            MessageHandlers.Add(
                "searchDialogRequest",
                new SearchDialogRequest(container, this, webView));
            MessageHandlers.Add(
                "pdfGenerationCompleted",
                new PdfGenerationCompleted(container, this, webView));
            MessageHandlers.Add(
                "addressChange",
                new AddressChange(container, this, webView, surfRestrictions));
        }

        /// <summary>
        /// Built on each access from the current view id. A view with id 3 writes lines that start
        /// with the view prefix followed by "3:", the same id-then-colon layout that
        /// WebViewMessageHandler parses on incoming lines.
        /// </summary>
        protected override string MessagePrefix
        {
            get
            {
                return WebViewMessageHandler.rpcCefViewPrefix + webView.ID.ToString() + ":";
            }
        }
    }
}
