/*
 * Handles a focus-gained message by raising the web view's got-focus event and replying with an
 * empty response.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {

	class GotFocus : BaseHandler {
		ChromiumWebView webView;

		public GotFocus(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			webView.FireGotFocus();
			SendResponse(messageId);
		}
	}
}
