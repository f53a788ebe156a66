/*
 * Builds web views through the Unity container: InternetExplorer throws, and every other browser
 * type resolves a ChromiumWebView.
 */
using System;
using Microsoft.Practices.Unity;
using GarmeVan.WebView;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.WebView
{
	internal class WebViewFactory : IWebViewFactory
	{
		private IUnityContainer container;
		public WebViewFactory(IUnityContainer container)
		{
			this.container = container;
		}

		public IWebView Create(BrowserType type, WebViewCreationParams parameters)
		{
			switch (type) {
			case BrowserType.InternetExplorer:
				throw new Exception("InternetExplorer is not supported right now.");
			case BrowserType.Chromium:
			default:
				// The override supplies the constructor argument named "parameters"; the container
				// resolves the rest.
				return container.Resolve<ChromiumWebView>(new ParameterOverride("parameters", parameters));
			}
		}

		public IWebView Create(BrowserType type, int viewId) {
			switch (type) {
				case BrowserType.InternetExplorer:
					throw new Exception("InternetExplorer is not supported right now.");
				case BrowserType.Chromium:
				default:
					// The override supplies the constructor argument named "viewId".
					return container.Resolve<ChromiumWebView>(new ParameterOverride("viewId", viewId));
			}
		}
		/// <summary>
		/// Does nothing, and the container is not disposed here.
		/// </summary>
		public void Dispose()
		{

		}
	}
}
