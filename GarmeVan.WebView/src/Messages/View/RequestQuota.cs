/*
 * Asks the user through a QuotaDialog whether an origin may get the requested storage quota, and
 * replies true only for OK. A user close and a cancellation from the cancel handler can race. The
 * isClosed flag, checked under syncRoot, lets only the first one act. A cancellation closes the
 * dialog and sends no reply.
 */
using System;
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts;
using GarmeVan.WebView.Windows;
using System.Threading;
using System.Windows.Forms;

namespace GarmeVan.WebView.Messages.View {

	class RequestQuota : BaseHandler {
		ChromiumWebView webView;
		IStringTable stringTable;

		public RequestQuota(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
			this.stringTable = container.Resolve<IStringTable>();
		}

		public override void Perform(string messageId, JArray args) {
			string origin = WebUtility.UrlDecode((string)args[0]);
			long newQuota = (long)args[1];
			QuotaDialog quotaDialog = new QuotaDialog(stringTable, origin, newQuota);
			bool isClosed = false;
			object syncRoot = new object();
			// syncRoot is held from here until the dialog's Shown event. This makes a close or
			// cancel arriving earlier wait for the dialog to appear.
			Monitor.Enter(syncRoot);
			quotaDialog.Shown += (s, e) => Monitor.Exit(syncRoot);
			quotaDialog.ClosedOrCanceled += (s, e) => {
				lock(syncRoot) {
					if(isClosed)
						return;
					isClosed = true;
					if(quotaDialog.DialogResult == System.Windows.Forms.DialogResult.OK) {
						SendResponse(messageId, true);
					} else {
						SendResponse(messageId, false);
					}
				}
				commands.CancelRequestHandler.UnregisterCancelableRequest(messageId);
			};
			commands.CancelRequestHandler.RegisterCancelableRequest(messageId, () => {
				lock(syncRoot) {
					if(isClosed)
						return;
					isClosed = true;
					quotaDialog.BeginInvoke(new Action(() => {
						if(quotaDialog.Visible) quotaDialog.Close();
					}));
				}
			});
			quotaDialog.ShowAsChild(webView.WindowHandle);
		}
	}
}
