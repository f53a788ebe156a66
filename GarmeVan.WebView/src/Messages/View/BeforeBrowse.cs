/*
 * Decides whether the browser may navigate to a URL and replies true to cancel or false to allow.
 * The white-list filters are checked first. If they pass and content filtering is on, the surf
 * restrictions must also allow the scheme and the URL in its frame context. Allowed navigations go
 * to the web view's navigation handling, and PDF-viewer URLs are not logged.
 */
using System;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using System.Net;

namespace GarmeVan.WebView.Messages.View
{
   internal class BeforeBrowse : BaseHandler {
      private ChromiumWebView webView;
      private IGarmeVanLegacyLog garmeVanLegacyLog;
      private SurfRestrictions surfRestrictions;
      private bool removeQueryParameters = true;

      public BeforeBrowse(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView, SurfRestrictions surfRestrictions) : base(container, commands) {
         this.webView = webView;
         this.garmeVanLegacyLog = container.Resolve<IGarmeVanLegacyLog>();
         this.surfRestrictions = surfRestrictions;

         var config = container.Resolve<IGarmeVanLegacyConfig>().Config;
         // Without a "logging" section the default of true is kept.
         if (config["logging"] != null) {
            this.removeQueryParameters = (bool)config["logging"]["removeQueryParametersFromUrl"];
         }
      }

      public override void Perform(string messageId, JArray args) {
         string url = WebUtility.UrlDecode((string)args[0]);
         url = url.Replace("file:///", "file://");

         bool isMainFrame = (bool)args[1];
         bool isSyncLoad = (bool)args[2];
         bool isWindowLoad = url.StartsWith("file://");

         string contextUrl = (string)args[3];

         bool logUrl = url.IndexOf("skpdf://garmevanpdfviewer/") == -1;

         var isAllowed = this.webView.IsUrlAllowedByWhiteListFilters(url);

         if (isAllowed && this.webView.ContentFilterLevel != ContentFilterLevel.NoFilter) {
            // Runs only when the white list already allowed the URL and the filter level is not
            // NoFilter. Both the scheme check and the URL check must pass.
            isAllowed = this.surfRestrictions.IsSchemeAllowed(url, true) && this.surfRestrictions.IsUrlAllowed(this.webView, contextUrl, url, isMainFrame, true);
         }

         if (isAllowed) {
            webView.HandleNavigation(contextUrl, isMainFrame, url, logUrl);
         }

         // The reply is the inverse of isAllowed, so true means "cancel this navigation".
         SendResponse(messageId, !isAllowed);
      }
   }
}
