/*
 * Handles a view-closed message by raising ViewClosed on a thread-pool task and replying at once,
 * so the reply does not wait for the callback's handlers.
 */
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {
	class Closed : BaseHandler {
		ChromiumWebView webView;

		public Closed(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			Task.Run(() => {
				if(webView.ViewClosed != null) {
					webView.ViewClosed();
				}
			});

			SendResponse(messageId);
		}
	}
}
