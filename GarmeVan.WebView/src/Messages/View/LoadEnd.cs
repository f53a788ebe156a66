/*
 * Handles the end of a page or frame load. For the main frame it raises PageLoaded with the
 * decoded URL. For every frame it then reports the load to the surf restrictions with the frame
 * URL before replying.
 */
using System;
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView.Messages.View {

	class LoadEnd : BaseHandler {
		ChromiumWebView webView;
		IOnScreenKeyboard onScreenKeyboard;
		SurfRestrictions surfRestrictions;

		public LoadEnd(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView, SurfRestrictions surfRestrictions) : base(container, commands) {
			this.webView = webView;
			this.onScreenKeyboard = container.Resolve<IOnScreenKeyboard>();
			this.surfRestrictions = surfRestrictions;
		}

		public override void Perform(string messageId, JArray args) {
			string url = WebUtility.UrlDecode((string)args[0]);
			bool isMainFrame = (bool)args[1];
			string frameUrl = (string)args[2];

			if(isMainFrame && webView.PageLoaded != null) {
				var loadArgs = new PageLoadArgs {
					IsMainFrame = isMainFrame,
					Uri = url
				};
				webView.PageLoaded(loadArgs);
			}

			// This runs for sub-frames too, and after PageLoaded, so the restrictions see every
			// finished load.
			this.surfRestrictions.LoadEnded(webView, frameUrl, url);

			SendResponse(messageId);
		}
	}
}
