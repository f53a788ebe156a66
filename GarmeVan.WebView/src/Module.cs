/*
 * Registers the WebView services in a Unity container and loads the app's localized string table.
 * Create keeps one Module for the process, so Container returns the container from the first call
 * and ignores later arguments. Create must therefore run before Container is read. Initialize
 * registers four services with one instance per container, then loads the strings and ties their
 * locale to the language manager.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Base.Contracts;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.WebView.Cache;
using GarmeVan.WebView.Contracts;
using GarmeVan.WebView.Contracts.Cache;
using GarmeVan.WebView.Messages;
using System.IO;

namespace GarmeVan.WebView
{
	public class Module : IModule
	{
		private IUnityContainer container;

		private static IModule module;

		public static IUnityContainer Container => ((Module)module).container;

		public static IModule Create(IUnityContainer container = null)
		{
			if (module == null)
			{
				module = new Module(container);
			}
			return module;
		}

		private Module(IUnityContainer container)
		{
			this.container = container;
		}

		public void Initialize()
		{
			container.RegisterType<IWebViewFactory, WebViewFactory>(new ContainerControlledLifetimeManager());
			container.RegisterType<IAuthenticationManager, AuthenticationManager>(new ContainerControlledLifetimeManager());
			container.RegisterType<ICacheManager, CacheManager>(new ContainerControlledLifetimeManager());
			container.RegisterType<ICefAppCommands, AppCommands>(new ContainerControlledLifetimeManager());
			ILanguageManager languageManager = container.Resolve<ILanguageManager>();
			StringTable stringTable = StringTable.Load(Path.Combine("assets", "strings", "app.xml"));
			stringTable.CurrentLocale = languageManager.CurrentLanguage;
			// The locale is updated on each language change, so lookups follow later switches
			// without reloading the file.
			languageManager.LanguageChange += delegate(string newCulture)
			{
				stringTable.CurrentLocale = newCulture;
			};
			container.RegisterInstance((IStringTable)stringTable);
		}
	}
}
