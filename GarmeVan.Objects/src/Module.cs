/*
 * Registers the object-layer contracts and their implementations in a Unity container, then offers
 * this assembly's public types to the JSON-RPC dispatcher. The module instance is created on the
 * first Create call. Initialize must run before RegisterRpcTypes, because RegisterRpcTypes
 * resolves IJsonRpcDispatcher, which only Initialize registers.
 */
using GarmeVan.Base.Contracts;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.System;
using GarmeVan.Objects.SiteRemote;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using System;
using System.IO.Abstractions;
using System.Reflection;
using GarmeVan.Objects.Printing;
using GarmeVan.Objects.Network;
using GarmeVan.Objects.Windows.SkLegacy;
using GarmeVan.Objects.IO;

namespace GarmeVan.Objects
{
    public class Module : IModule
    {
        private IUnityContainer container;
        private static IModule module;

        /// <summary>
        /// Later calls return the first instance and ignore their argument. The first call must
        /// pass a container, since Initialize and RegisterRpcTypes both use it.
        /// </summary>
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
            // Registrations without a lifetime manager yield a new instance on each resolve. Those
            // with ContainerControlledLifetimeManager share one instance per container: the unique
            // ID, the global resource manager, the legacy session and the legacy browser window.
            this.container.RegisterType<IJsonRpcDispatcher, JsonRpcDispatcher>();
            this.container.RegisterType<IUniqueID, UniqueID>(new ContainerControlledLifetimeManager());
            // ObjectModel is transient here, so each resolve of IObjectModel yields a fresh
            // instance. Per-engine code must therefore pass a single instance around rather than
            // resolve it again.
            this.container.RegisterType<IObjectModel, Core.ObjectModel>();
            this.container.RegisterType<IGlobalResourceManager, GlobalResourceManager>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<GarmeVan.Objects.Contracts.ISkLegacy, Windows.SkLegacy.SkLegacyGarmeVan>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<ISkLegacyBrowserWindow, Windows.SkLegacy.BrowserWindow>(new ContainerControlledLifetimeManager());
            // global:: is needed because System inside this namespace resolves to
            // GarmeVan.Objects.System. That would hide System.IO.Abstractions, and the same holds
            // for the IFileSystem registered below.
            this.container.RegisterType<global::System.IO.Abstractions.IFileSystem, global::System.IO.Abstractions.FileSystem>();
            this.container.RegisterType<IFileDownload, FileDownload>();
            this.container.RegisterType<IWebViewProcess, WebViewProcess>();
            this.container.RegisterType<Contracts.IFileSystem, GarmeVan.Objects.IO.FileSystem>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.IEnvironment, GarmeVan.Objects.System.Environment>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.ILanguage, GarmeVan.Objects.System.Language>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.SiteRemote.IRegistration, SiteRemote.Registration>();
            this.container.RegisterType<IApps, Apps>();
            this.container.RegisterType<ICurrent, Current>();
            this.container.RegisterType<IRoot, Root>();
            this.container.RegisterType<ILog, Logger>();
            this.container.RegisterType<ISerial, GarmeVan.Objects.IO.Serial>();
            this.container.RegisterType<IVersion, Version>();
            this.container.RegisterType<ISecurity, Security>();
            this.container.RegisterType<ISystem, SystemModule>();
            this.container.RegisterType<IActivityTracker, ActivityTracker>();
            this.container.RegisterType<IConfig, Config>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.SiteRemote.IBlackboard, SiteRemote.Blackboard>();
            this.container.RegisterType<Contracts.Printing.IPrinting, Printing.Printing>();
            // Two different IPrinter contracts are registered, the printing one and the legacy RPC
            // one, each mapped to its own implementation.
            this.container.RegisterType<Contracts.Printing.IPrinter, Printing.Printer>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.Printing.IPrintJob, PrintJob>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.SkLegacy.IPrinter, Windows.SkLegacy.Printer>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.SkLegacy.IDevices, GarmeVan.Objects.Windows.SkLegacy.Devices>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.SkLegacy.ISiteSkin, GarmeVan.Objects.Windows.SkLegacy.SiteSkin>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.ISurfTime, SurfTime>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.IFileIcon, FileIcon>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.IFileModule, GarmeVan.Objects.System.FileModule>();
            this.container.RegisterType<GarmeVan.Objects.Contracts.IScreenShot, GarmeVan.Objects.System.ScreenShot>();
            this.container.RegisterType<IScreens, Screens>();
        }

        /// <summary>
        /// Resolving IJsonRpcDispatcher gives a new dispatcher each time, because its registration
        /// is transient.
        /// </summary>
        public void RegisterRpcTypes()
        {
            var dispatcher = this.container.Resolve<IJsonRpcDispatcher>();
            // GetExportedTypes returns only the public types visible outside the assembly, so
            // internal classes are never handed to the dispatcher.
            var types = this.GetAssembly().GetExportedTypes();
            dispatcher.AddTypes(types);
        }

        public Assembly GetAssembly()
        {
            // GetType() here is this Module class, so the result is the Objects assembly.
            return this.GetType().Assembly;
        }
    }
}
