/*
 * Builds ObjectModelWebView instances through the Unity container and keeps them in the shared
 * resource list, keyed by view ID. A view whose ID is -1 is returned as null and never added.
 * Otherwise a removal handler is chained onto its Disposed delegate before it is added, so
 * disposing the view drops it from the list.
 */
using Microsoft.Practices.Unity;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;

namespace GarmeVan.ObjectModelJSEngine
{
	public class ObjectModelWebViewFactory : IObjectModelWebViewFactory
	{
		private IWebViewFactory webViewFactory;

		private IUnityContainer container;

		private IGlobalResourceManager resources;

		public ObjectModelWebViewFactory(IUnityContainer container, IWebViewFactory webViewFactory, IGlobalResourceManager resources)
		{
			this.webViewFactory = webViewFactory;
			this.container = container;
			this.resources = resources;
		}

		public IObjectModelWebView Create(BrowserType browserType, WebViewCreationParams parameters)
		{
			// A null parameter set becomes EmptyWebViewCreationParams, which the view's
			// constructor turns back into a null field.
			ResolverOverride[] overrides = new ResolverOverride[2]
			{
				new ParameterOverride("browserType", browserType),
				new ParameterOverride("parameters", parameters ?? new EmptyWebViewCreationParams())
			};
			ObjectModelWebView webView = container.Resolve<ObjectModelWebView>(overrides);
			if (webView.ID == -1)
			{
				return null;
			}
			// Delegate.Combine keeps any handler already on Disposed and adds the removal after
			// it.
			webView.Disposed = (System.Action)System.Delegate.Combine(webView.Disposed, new System.Action(delegate
			{
				resources.Remove(webView.ID);
			}));
			resources.Add(webView.ID, webView);
			return webView;
		}
	}
}
