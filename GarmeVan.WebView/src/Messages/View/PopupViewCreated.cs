/*
 * Passes a new popup's view id, handle, URL and options to PopupViewCreated, then replies with an
 * empty response. A fourth argument that is not a JSON object, such as null, is replaced by an
 * empty JObject.
 */
using System;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {
	class PopupViewCreated : BaseHandler {
		ChromiumWebView webView;

		public PopupViewCreated(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			int popupViewId = (int)args[0];
			int popupHandle = (int)args[1];
			string url = (string)args[2];
			JObject popupArgs = args[3].Type == JTokenType.Object ? (JObject)args[3] : new JObject();

			if(webView.PopupViewCreated != null) {
				webView.PopupViewCreated(popupViewId, popupHandle, url, popupArgs);
			}

			SendResponse(messageId);
		}
	}
}
