/*
 * Reports a main-frame load failure to PageError with the decoded failed URL and the error code.
 * Sub-frame failures get only the empty reply, and the error text is not passed on.
 */
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.WebView.Contracts;
using System;

namespace GarmeVan.WebView.Messages.View {

	class LoadError : BaseHandler {
		ChromiumWebView webView;

		public LoadError(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			int errorCode = (int)args[0];
			bool isMainFrame = (bool)args[1];
			string errorText = (string)args[2];
			string failedUrl = WebUtility.UrlDecode((string)args[3]);

			if(webView.PageError != null & isMainFrame) {
				PageErrorArgs errorArgs = new PageErrorArgs {
					Uri = failedUrl,
					ErrorCode = errorCode
				};
				webView.PageError(errorArgs);
			}

			SendResponse(messageId);
		}
	}
}
