/*
 * Keeps one shared module instance, created lazily. Creating it stores the given container in the
 * static Container property. Initialize and RegisterRpcTypes do nothing, and GetAssembly returns
 * the assembly that holds this class.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Base.Contracts;
using System.Reflection;

namespace GarmeVan.NodeJSApp {
    public class Module : IModule {
        private static IModule module = null;

        /// <summary>
        /// Only the first call constructs the module and sets Container. Later calls return that
        /// module and ignore their argument.
        /// </summary>
        public static IModule Create(IUnityContainer container = null)
        {
            if (module == null)
            {
                module = new Module(container);
            }

            return module;
        }

        public static IUnityContainer Container
        {
            get; set;
        }

        private Module(IUnityContainer container)
        {
            Module.Container = container;
        }

        public void Initialize()
        {
        }

        public void RegisterRpcTypes()
        {
        }

        public Assembly GetAssembly()
        {
            return GetType().Assembly;
        }
    }
}
