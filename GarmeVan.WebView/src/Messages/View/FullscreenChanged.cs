/*
 * Forwards fullscreen changes to the web view's FullscreenChanged callback. Once loading is over,
 * it also shows or closes a close-fullscreen button. The button lives on its own background thread
 * with its own message loop, so closing it is marshalled there with Invoke.
 * currentCloseFullscreenButton holds the single live button, or null when none is shown. It is
 * cleared by both close paths and by the FormClosed handler.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.WebView.Windows;

namespace GarmeVan.WebView.Messages.View {

	class FullscreenChanged : BaseHandler, IDisposable {
		ChromiumWebView webView;
		CloseButtonBackground currentCloseFullscreenButton;
		IWorkarea workarea;

		public FullscreenChanged(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
			this.webView = webView;
			this.workarea = container.Resolve<IWorkarea>();
		}

		public override void Perform(string messageId, JArray args) {
			bool isFullscreen = (bool)args[0];
			bool isLoading = (bool)args[1];

			if(webView.FullscreenChanged != null)
				webView.FullscreenChanged(isFullscreen, isLoading);

			// While loading, only the callback runs and the button is left as it is.
			if(isLoading)
				return;

			var workAreaRect = workarea.WorkArea;
			if(isFullscreen) {
				if(currentCloseFullscreenButton != null)
					return;
				new Thread(new ThreadStart(() => {
					// The button sits 20 pixels in from the work area's top-left corner, so a work
					// area starting at (0, 0) puts it at (20, 20).
					currentCloseFullscreenButton = new CloseButtonBackground(new System.Drawing.Point(workAreaRect.Left + 20, workAreaRect.Top + 20));
					currentCloseFullscreenButton.FormClosed += new FormClosedEventHandler(currentCloseFullscreenButton_FormClosed);
					currentCloseFullscreenButton.Show(webView);
					Application.Run();
				})) { IsBackground = true }.Start();
			} else {
				if(currentCloseFullscreenButton == null)
					return;
				currentCloseFullscreenButton.Invoke(new Action(() => {
					currentCloseFullscreenButton.Close();
					currentCloseFullscreenButton = null;
				}));
			}
		}

		void currentCloseFullscreenButton_FormClosed(object sender, FormClosedEventArgs e) {
			currentCloseFullscreenButton = null;
		}

		public void Dispose() {
			if(currentCloseFullscreenButton != null) {
				currentCloseFullscreenButton.Invoke(new Action(() => {
					currentCloseFullscreenButton.Close();
					currentCloseFullscreenButton = null;
				}));
			}
		}
	}
}
