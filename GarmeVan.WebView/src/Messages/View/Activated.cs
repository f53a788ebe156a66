/*
 * Handles a view-activated message by raising the web view's activation event, then replying to
 * the message with an empty response.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {
	class Activated : BaseHandler {
		ChromiumWebView webView;

		public Activated(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			webView.FireActivated();
			SendResponse(messageId);
		}
	}
}
