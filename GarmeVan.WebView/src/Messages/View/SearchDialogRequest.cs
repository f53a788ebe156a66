/*
 * Handles a search request by asking the web view to display its search dialog, then replies to
 * the message with an empty response.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {

	class SearchDialogRequest : BaseHandler {
		ChromiumWebView webView;

		public SearchDialogRequest(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			webView.DisplaySearchDialog();
			SendResponse(messageId);
		}
	}
}
