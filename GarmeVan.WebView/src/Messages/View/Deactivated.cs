/*
 * Handles a view-deactivated message by raising the web view's deactivation event, then replying
 * to the message with an empty response.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {

	class Deactivated : BaseHandler {
		ChromiumWebView webView;

		public Deactivated(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			webView.FireDeactivated();
			SendResponse(messageId);
		}
	}
}
