/*
 * Decides whether a resource request must be canceled and replies with that flag. The white-list
 * check always runs. The scheme, content and URL checks then run in that order, each only when its
 * bit is set in the flags argument, and checking stops at the first rejection.
 */
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {

	class CheckMustCancelRequest : BaseHandler {
		ChromiumWebView webView;
		SurfRestrictions surfRestrictions;

		public CheckMustCancelRequest(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView, SurfRestrictions surfRestrictions) : base(container, commands) {
			this.webView = webView;
			this.surfRestrictions = surfRestrictions;
		}

		public override void Perform(string messageId, JArray args) {
			string url = WebUtility.UrlDecode((string)args[0]);
			bool isMainFrame = (bool)args[1];
			string frameURL = (string)args[2];
			string originURL = (string)args[3];
			CheckMustCancelRequestFlags flags = (CheckMustCancelRequestFlags)(int)args[4];

			bool cancelRequest = !webView.IsUrlAllowedByWhiteListFilters(url);
			// For example, with only CheckUrl set, a white-listed URL skips the scheme and content
			// checks and is judged by IsUrlAllowed alone.
			if(!cancelRequest && (flags & CheckMustCancelRequestFlags.CheckScheme) != 0)
				cancelRequest = !surfRestrictions.IsSchemeAllowed(url, true);
			if(!cancelRequest && (flags & CheckMustCancelRequestFlags.CheckContent) != 0)
				cancelRequest = !surfRestrictions.IsContentAllowed(webView, frameURL, url, originURL, true);
			if(!cancelRequest && (flags & CheckMustCancelRequestFlags.CheckUrl) != 0)
				cancelRequest = !surfRestrictions.IsUrlAllowed(webView, frameURL, url, isMainFrame, true);

			SendResponse(messageId, cancelRequest);
		}
	}
}
