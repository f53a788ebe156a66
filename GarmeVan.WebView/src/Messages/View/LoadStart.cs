/*
 * Handles the start of a page or frame load. Every load goes to the web view's navigation handling
 * without logging the URL. For a main-frame load, the page URL is also given to the on-screen
 * keyboard for the view at index 0 when the web view is browsable, and PageLoading is raised.
 */
using System;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;
using System.Net;

namespace GarmeVan.WebView.Messages.View
{
   internal class LoadStart : BaseHandler {
      private ChromiumWebView webView;
      private IOnScreenKeyboard onScreenKeyboard;
      private IGlobalResourceManager viewManager;

      public LoadStart(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
         this.webView = webView;
         this.onScreenKeyboard = container.Resolve<IOnScreenKeyboard>();
         this.viewManager = container.Resolve<IGlobalResourceManager>();
      }

      public override void Perform(string messageId, JArray args) {
         string url = WebUtility.UrlDecode((string)args[0]);
         bool isMainFrame = (bool)args[1];
         string contextUrl = (string)args[2];

         // The final false stops this URL from being logged.
         webView.HandleNavigation(contextUrl, isMainFrame, url, false);

         if (isMainFrame) {
            //update onscreen keyboards url
            if (webView.IsBrowsable) {
               // The view at index 0 is cast to IWebView, and its window handle ties the
               // keyboard's URL to that window.
               IWebView skView = (IWebView)this.viewManager.Get(0);
               onScreenKeyboard.SetUrlForWindow(skView.WindowHandle, url);
            }
            if (webView.PageLoading != null) {
               webView.PageLoading(new PageLoadArgs() { IsMainFrame = isMainFrame, Uri = url });
            }
         }
         SendResponse(messageId, null);
      }
   }
}
