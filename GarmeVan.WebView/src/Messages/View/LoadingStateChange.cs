/*
 * Forwards the loading flag and the back and forward availability from the first three arguments
 * to LoadingStateChange as one LoadingStateChangeArgs. The arguments are read only when a handler
 * is attached, and the reply is always empty.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView.Messages.View {
	class LoadingStateChange : BaseHandler {
		ChromiumWebView webView;

		public LoadingStateChange(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			if(webView.LoadingStateChange != null) {
				bool isLoading = (bool)args[0];
				bool canGoBack = (bool)args[1];
				bool canGoForward = (bool)args[2];
				webView.LoadingStateChange(new LoadingStateChangeArgs { IsLoading = isLoading, CanGoBack = canGoBack, CanGoForward = canGoForward });
			}
			SendResponse(messageId);
		}
	}
}
