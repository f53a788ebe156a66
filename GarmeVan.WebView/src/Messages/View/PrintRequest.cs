/*
 * Turns a print request message into a PrintRequestArgs holding the job name and whether PDF
 * output is wanted, and raises it through FirePrintRequest. The reply is empty and says nothing
 * about whether printing happened.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView.Messages.View {

	class PrintRequest : BaseHandler {
		ChromiumWebView webView;
		IGarmeVanLegacyLog garmeVanLegacyLog;

		public PrintRequest(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
			this.garmeVanLegacyLog = container.Resolve<IGarmeVanLegacyLog>();
		}

		public override void Perform(string messageId, JArray args) {
			string jobName = (string)args[0];
			bool isPDF = (bool)args[1];
			webView.FirePrintRequest(new PrintRequestArgs { JobName = jobName, IsPDF = isPDF });
			SendResponse(messageId);
		}
	}
}
