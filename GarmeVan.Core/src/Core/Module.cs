/*
 * Registers the Core services. Services that hold shared state or events are single instances per
 * container; a process starter is new per resolve (one per child process).
 */
using GarmeVan.Base.Contracts;
using GarmeVan.Core.Contracts;
using Microsoft.Practices.Unity;

namespace GarmeVan.Core
{
    public class Module : IModule
    {
        private IUnityContainer container;

        /// <summary>A new module for every container, so each container gets the Core services.</summary>
        public static IModule Create(IUnityContainer container = null)
        {
            // Create only stores the container; nothing is registered until Initialize runs.
            return new Module(container);
        }

        private Module(IUnityContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Registering builds no objects. Each singleton is created on its first Resolve and then
        /// kept by the container, so GarmeVanLegacy, for example, starts its COM thread only when
        /// something first needs IGarmeVanLegacy.
        /// </summary>
        public void Initialize()
        {
            // As singletons, the process arguments are parsed and the config= value is decoded
            // once per container.
            container.RegisterType<ICommandLine, CommandLine>(new ContainerControlledLifetimeManager());
            container.RegisterType<IApplicationConfig, ApplicationConfig>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAppInfo, AppInfo>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDebugConsoleOutput, DebugConsoleOutput>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILog, AppLog>(new ContainerControlledLifetimeManager());
            // One EventHub per container, so publishers and subscribers resolved from the same
            // container share topics; objects from another container do not see them.
            container.RegisterType<IEventHub, EventHub>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDispatcher, WorkDispatcher>(new ContainerControlledLifetimeManager());
            container.RegisterType<IProcessInputHandler, ProcessInputHandler>(new ContainerControlledLifetimeManager());
            container.RegisterType<INodeJSProcess, NodeJSProcess>(new ContainerControlledLifetimeManager());
            // With no lifetime manager Unity uses a transient lifetime, so each Resolve of
            // IProcessStarter builds a new ProcessStarter.
            container.RegisterType<IProcessStarter, ProcessStarter>();

            // One GarmeVanLegacy per container means one COM thread and one host object, shared by
            // every legacy wrapper below through its constructor parameter.
            container.RegisterType<IGarmeVanLegacy, GarmeVanLegacy>(new ContainerControlledLifetimeManager());
            // IGarmeVanLegacyConfig and IConfig both map to GarmeVanLegacyConfig. That class keeps
            // no state beyond the host reference and rereads the file on every access, so
            // consumers of either interface see the same configuration.
            container.RegisterType<IGarmeVanLegacyConfig, GarmeVanLegacyConfig>(new ContainerControlledLifetimeManager());
            container.RegisterType<IConfig, GarmeVanLegacyConfig>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGarmeVanLegacyLog, GarmeVanLegacyLog>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGarmeVanLegacyTraywindowInfo, GarmeVanLegacyTraywindowInfo>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGarmeVanLegacyBrowserWindow, GarmeVanLegacyBrowserWindow>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IVersion, ProductVersion>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.ISecurity, Security>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.ISurfTime, SurfTime>(new ContainerControlledLifetimeManager());
            // Devices and CustomCommands attach their handlers to host events in their
            // constructors. As singletons, each attaches once per container, when first resolved.
            container.RegisterType<Contracts.SkLegacy.IDevices, Devices>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IProgramFlow, ProgramFlow>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IExternalApps, ExternalApps>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.ISiteCash, SiteCash>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.ISiteSkin, SiteSkin>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IURLs, URLs>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IWorkarea, Workarea>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IOnScreenKeyboard, OnScreenKeyboard>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IScreenSaver, ScreenSaver>(new ContainerControlledLifetimeManager());
            // A single LanguageManager holds the current language, so Language and every other
            // consumer share one value and one LanguageChange event.
            container.RegisterType<Contracts.SkLegacy.ILanguageManager, LanguageManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<Contracts.SkLegacy.IPrinter, Printer>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISchemes, Schemes>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISiteCoach, SiteCoach>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISurfArea, SurfArea>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDialogs, Dialogs>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICustomCommands, CustomCommands>(new ContainerControlledLifetimeManager());
            // As a singleton, the manager's id map and events are shared by every consumer, and
            // the Download objects it creates report to that same instance.
            container.RegisterType<IDownloadManager, DownloadManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISystemDialogs, SystemDialogs>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISiteRemote, SiteRemote>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileIcon, FileIcon>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileModule, FileModule>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILanguage, Language>(new ContainerControlledLifetimeManager());
            container.RegisterType<IScreenShot, ScreenShot>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISystem, SystemCommands>(new ContainerControlledLifetimeManager());
            container.RegisterType<IView, View>(new ContainerControlledLifetimeManager());
            // SerialPort and WebViewProcess are transient like ProcessStarter, so every resolve
            // yields a new object.
            container.RegisterType<ISerialPort, SerialPort>();
            container.RegisterType<IWebViewProcess, WebViewProcess>();
        }
    }
}
