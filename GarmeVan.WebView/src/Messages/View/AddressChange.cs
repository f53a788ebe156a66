/*
 * Handles an address-change message by decoding the reported URL, passing it to the web view's
 * navigation handling, deciding whether the request must be canceled, and replying with that flag.
 * The white-list check runs first. The scheme and URL restrictions are consulted only when that
 * check passes and the view's content filter level is not NoFilter.
 */
using System;
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebView.Messages.View {

	class AddressChange : BaseHandler {
		ChromiumWebView webView;
		IGarmeVanLegacyLog garmeVanLegacyLog;
		SurfRestrictions surfRestrictions;
		bool removeQueryParameters = true;

		public AddressChange(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView, SurfRestrictions surfRestrictions) : base(container, commands) {
			this.webView = webView;
			this.garmeVanLegacyLog = container.Resolve<IGarmeVanLegacyLog>();
			this.surfRestrictions = surfRestrictions;
			JObject config = container.Resolve<IGarmeVanLegacyConfig>().Config;
			// Without a logging section, removeQueryParameters keeps its default of true.
			if(config["logging"] != null) {
				removeQueryParameters = (bool)config["logging"]["removeQueryParametersFromUrl"];
			}
		}

		public override void Perform(string messageId, JArray args) {
			string url = WebUtility.UrlDecode((string)args[0]);
			url = url.Replace("file:///", "file://");
			bool isMainFrame = (bool)args[1];
			bool isFileUri = url.StartsWith("file://");
			string frameUrl = (string)args[2];

			webView.HandleNavigation(frameUrl, isMainFrame, url, false);

			bool cancelRequest = !webView.IsUrlAllowedByWhiteListFilters(url);
			if(!cancelRequest && webView.ContentFilterLevel != ContentFilterLevel.NoFilter) {
				cancelRequest = !surfRestrictions.IsSchemeAllowed(url, true) ||
					!surfRestrictions.IsUrlAllowed(webView, frameUrl, url, isMainFrame, true);
			}

			// AddressChanged fires only for the main frame, and it fires even when the reply is
			// about to cancel the request.
			if(webView.AddressChanged != null && isMainFrame) webView.AddressChanged(url);
			SendResponse(messageId, cancelRequest);
		}
	}
}
