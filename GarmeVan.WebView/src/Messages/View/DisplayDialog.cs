/*
 * Shows alert, confirm and prompt dialogs for a view message. It replies with a JSON object
 * holding success and suppress, and for prompts also the user's input. Each dialog registers a
 * cancel callback that closes it, and its close handler unregisters that callback before replying.
 * CanDisplayDialogs is shared across requests: each closed dialog writes back its own
 * CanDisplayDialogs value. Once that value is false, every later request is answered at once
 * without a dialog.
 */
using System;
using System.Net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Windows;

namespace GarmeVan.WebView.Messages.View {

	class DisplayDialog : BaseHandler {
		ChromiumWebView webView;
		IStringTable stringTable;

		/// <summary>
		/// Starts true. After a dialog turns it off, Perform answers each request with success
		/// false and suppress true.
		/// </summary>
		public bool CanDisplayDialogs = true;

		public DisplayDialog(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
			this.stringTable = container.Resolve<IStringTable>();
		}

		public override void Perform(string messageId, JArray args) {
			string origin = WebUtility.UrlDecode((string)args[0]);
			int dialogType = (int)args[1];
			string message = (string)args[2];
			string defaultPromptText = (string)args[3];

			// Type 0 shows an alert, 1 a confirm and 2 a prompt. Any other number, such as 3,
			// reaches the else branch and gets success false, with suppress reflecting the current
			// flag.
			if(CanDisplayDialogs && dialogType == 0)
				Alert(messageId, origin, message);
			else if(CanDisplayDialogs && dialogType == 1)
				Confirm(messageId, origin, message);
			else if(CanDisplayDialogs && dialogType == 2)
				Prompt(messageId, origin, message, defaultPromptText);
			else {
				JObject result = new JObject();
				result["success"] = false;
				result["suppress"] = !CanDisplayDialogs;
				SendResponse(messageId, result);
			}
		}

		void Prompt(string messageId, string origin, string message, string defaultPromptText) {
			var promptDialog = new PromptDialog(stringTable, origin, message, defaultPromptText);
			// Invoke runs the close on the dialog's own thread. The Visible check skips a dialog
			// that is no longer on screen.
			commands.CancelRequestHandler.RegisterCancelableRequest(messageId, () => {
				promptDialog.Invoke(new Action(() => {
					if(promptDialog.Visible) promptDialog.Close();
				}));
			});
			promptDialog.ClosedOrCanceled += (object s, System.Windows.Forms.FormClosedEventArgs e) => {
				commands.CancelRequestHandler.UnregisterCancelableRequest(messageId);
				JObject result = new JObject();
				// success is true only for DialogResult.OK, so a canceled or dismissed prompt
				// reports false, together with whatever UserInput holds.
				result["success"] = (promptDialog.DialogResult == System.Windows.Forms.DialogResult.OK);
				result["userInput"] = promptDialog.UserInput;
				CanDisplayDialogs = promptDialog.CanDisplayDialogs;
				result["suppress"] = !CanDisplayDialogs;
				SendResponse(messageId, result);
			};
			promptDialog.ShowAsChild(webView.WindowHandle);
		}

		/// <summary>
		/// Follows the same flow as Prompt, but the reply carries only success and suppress.
		/// </summary>
		void Confirm(string messageId, string origin, string message) {
			var confirmDialog = new ConfirmDialog(stringTable, origin, message);
			commands.CancelRequestHandler.RegisterCancelableRequest(messageId, () => {
				confirmDialog.Invoke(new Action(() => {
					if(confirmDialog.Visible) confirmDialog.Close();
				}));
			});
			confirmDialog.ClosedOrCanceled += (object s, System.Windows.Forms.FormClosedEventArgs e) => {
				commands.CancelRequestHandler.UnregisterCancelableRequest(messageId);
				JObject result = new JObject();
				result["success"] = (confirmDialog.DialogResult == System.Windows.Forms.DialogResult.OK);
				CanDisplayDialogs = confirmDialog.CanDisplayDialogs;
				result["suppress"] = !CanDisplayDialogs;
				SendResponse(messageId, result);
			};
			confirmDialog.ShowAsChild(webView.WindowHandle);
		}

		void Alert(string messageId, string origin, string message) {
			var alertDialog = new AlertDialog(stringTable, origin, message);
			commands.CancelRequestHandler.RegisterCancelableRequest(messageId, () => {
				alertDialog.Invoke(new Action(() => {
					if(alertDialog.Visible) alertDialog.Close();
				}));
			});
			alertDialog.ClosedOrCanceled += (object s, System.Windows.Forms.FormClosedEventArgs e) => {
				commands.CancelRequestHandler.UnregisterCancelableRequest(messageId);
				JObject result = new JObject();
				result["success"] = (alertDialog.DialogResult == System.Windows.Forms.DialogResult.OK);
				CanDisplayDialogs = alertDialog.CanDisplayDialogs;
				result["suppress"] = !CanDisplayDialogs;
				SendResponse(messageId, result);
			};
			alertDialog.ShowAsChild(webView.WindowHandle);
		}
	}
}
