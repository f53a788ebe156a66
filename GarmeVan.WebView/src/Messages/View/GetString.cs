/*
 * Replies with the string table's entry for the identifier in the second argument. The numeric
 * first argument is read but takes no part in the lookup.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebView.Messages.View {

	class GetString : BaseHandler {
		IStringTable stringTable;
		ChromiumWebView webView;

		public GetString(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.stringTable = container.Resolve<IStringTable>();
			this.webView = webView;
		}

		public override void Perform(string messageId, JArray args) {
			int id = (int)args[0];
			string identifier = (string)args[1];
			SendResponse(messageId, stringTable.GetString(identifier));
		}
	}
}
