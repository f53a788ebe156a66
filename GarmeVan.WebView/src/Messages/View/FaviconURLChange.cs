/*
 * Handles a favicon change by converting each argument to a string and passing the array to
 * PageFaviconChange when a handler is attached. It always replies with an empty response.
 */
using System.Linq;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {
	class FaviconURLChange : BaseHandler {
		ChromiumWebView webView;

		public FaviconURLChange(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			if (webView.PageFaviconChange != null) {
				var faviconUrls = args
										.Select((t) => (string)t)
										.ToArray();
				webView.PageFaviconChange(faviconUrls);
			}

			SendResponse(messageId);
		}
	}
}
