/*
 * Registers the object-model engine, node factory, web view and web view factory types in a Unity
 * container. One shared Module is created on the first Create call and reused afterwards.
 */
using Microsoft.Practices.Unity;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.Base.Contracts;
using GarmeVan.Objects.Contracts;

namespace GarmeVan.ObjectModelJSEngine
{
	public class Module : IModule
	{
		private IUnityContainer container;

		private static IModule module;

		private Module(IUnityContainer container)
		{
			this.container = container;
		}

		/// <summary>
		/// Later calls return the first instance and ignore their argument. The first call must
		/// pass a container, because Initialize uses it.
		/// </summary>
		public static IModule Create(IUnityContainer container = null)
		{
			if (module == null)
			{
				module = new Module(container);
			}
			return module;
		}

		public void Initialize()
		{
			container.RegisterType<IObjectModelJSEngine, ObjectModelJSEngine>();
			container.RegisterType<IObjectModelNodeJSFactory, ObjectModelNodeJSFactory>();
			container.RegisterType<IObjectModelWebView, ObjectModelWebView>();
			container.RegisterType<IObjectModelWebViewFactory, ObjectModelWebViewFactory>();
		}
	}
}
