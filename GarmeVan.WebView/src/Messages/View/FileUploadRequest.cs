/*
 * Answers a file-upload request message with true after reading its URL, frame and file-info
 * arguments. An empty URL string is kept empty rather than URL-decoded.
 */
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Messages.View {
	class FileUploadRequest : BaseHandler {
		ChromiumWebView webView;

		public FileUploadRequest(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
		}
		public override void Perform(string messageId, JArray args) {
			string url = ((string)args[0]) != "" ? WebUtility.UrlDecode((string)args[0]) : "";
			bool isMainFrame = (bool)args[1];
			string frameUrl = (string)args[2];
			JToken fileInfo = args[3];
			SendResponse(messageId, true);
		}
	}
}
