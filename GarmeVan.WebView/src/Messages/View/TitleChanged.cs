/*
 * Passes the new page title from the first argument to PageTitleChanged when a handler is
 * attached, and always replies with an empty response.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {
	class TitleChanged : BaseHandler {
		ChromiumWebView webView;

		public TitleChanged(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			if(webView.PageTitleChanged != null) {
				string title = (string)args[0];
				webView.PageTitleChanged(title);
			}

			SendResponse(messageId);
		}
	}
}
