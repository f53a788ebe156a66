/*
 * Answers certificate-error messages. When system.ignoreCertificateErrors is set, it replies true
 * at once. Otherwise it shows a CertificateDialog on its own STA thread and replies with whether
 * the user pressed OK. Requests are keyed by decoded URL in pendingRequests under syncRoot, so a
 * second error for a URL that already has a dialog only adds another OnCompleted reply. Each
 * PendingRequest is also locked on itself, which orders the dialog setup in ThreadProc against
 * Cancel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Windows;

namespace GarmeVan.WebView.Messages.View {

	class CertificateError : BaseHandler {
		IStringTable stringTable;
		ChromiumWebView webView;
		bool ignoreCertificateErrors;
		Dictionary<string, PendingRequest> pendingRequests = new Dictionary<string, PendingRequest>();
		object syncRoot = new object();

		public CertificateError(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
			this.stringTable = container.Resolve<IStringTable>();
			JToken element = container.Resolve<IGarmeVanLegacyConfig>().Config["system"]["ignoreCertificateErrors"];
			if(element != null) {
				ignoreCertificateErrors = (bool)element;
			}
		}

		public override void Perform(string messageId, JArray args) {
			if(ignoreCertificateErrors) {
				SendResponse(messageId, true);
				return;
			}
			CertificateErrorType errorType = (CertificateErrorType)(int)args[0];
			string url = WebUtility.UrlDecode((string)args[1]);
			lock(syncRoot) {
				PendingRequest pendingRequest;
				// Only the first request for a URL starts a thread. The request's own lock is held
				// until every field is set, so ThreadProc, which locks the same object, cannot
				// read a half-filled request.
				if(!pendingRequests.TryGetValue(url, out pendingRequest)) {
					pendingRequest = new PendingRequest();
					lock(pendingRequest) {
						pendingRequests.Add(url, pendingRequest);
						pendingRequest.Url = url;
						pendingRequest.Error = errorType;
						pendingRequest.Thread = new System.Threading.Thread(ThreadProc);
						pendingRequest.MessageId = messageId;
						pendingRequest.RequestHasBeenCanceled = false;
						commands.CancelRequestHandler.RegisterCancelableRequest(messageId, pendingRequest.Cancel);
						pendingRequest.Thread.SetApartmentState(System.Threading.ApartmentState.STA);
						pendingRequest.Thread.Start(pendingRequest);
					}
				}
				// This runs for new and existing requests alike, so every messageId for the URL
				// gets the same result. Only the first messageId is registered as cancelable.
				pendingRequest.OnCompleted += (result) => {
					SendResponse(messageId, new JValue(result));
				};
			}

		}

		class PendingRequest {
			public System.Threading.Thread Thread;
			public CertificateDialog Dialog;
			public Action<bool> OnCompleted;
			public string Url;
			public CertificateErrorType Error;
			public string MessageId;
			internal bool RequestHasBeenCanceled;

			public void Cancel() {
				lock(this) {
					RequestHasBeenCanceled = true;
					if(Dialog == null || Dialog.IsDisposed)
						return;
					Dialog.BeginInvoke(new Action(() => {
						Dialog.Close();
					}));
				}
			}
		}

		void ThreadProc(object param) {
			PendingRequest request = (PendingRequest)param;
			// If Cancel got the lock first, no dialog is created, the URL entry is dropped, and
			// OnCompleted is never called, so no reply is sent.
			lock(request) {
				if(request.RequestHasBeenCanceled) {
					lock(syncRoot)
						pendingRequests.Remove(request.Url);
					return;
				}
				request.Dialog = new CertificateDialog(stringTable, request.Url, request.Error);
				request.Dialog.ClosedOrCanceled +=
					(object s, FormClosedEventArgs e) => {
						lock(request) {
							if(!request.RequestHasBeenCanceled) {
								commands.CancelRequestHandler.UnregisterCancelableRequest(request.MessageId);
								bool result = request.Dialog.DialogResult == DialogResult.OK;
								request.OnCompleted(result);
							}
						}
						Application.ExitThread();
					};
			}
			request.Dialog.ShowAsChild(webView.WindowHandle);
			lock(syncRoot)
				pendingRequests.Remove(request.Url);
		}
	}
}
