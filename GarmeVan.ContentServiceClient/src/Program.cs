/*
 * Runs the content service client as a process. It builds a Unity container from the module list,
 * registers the logger and one ContentServiceClient, resolves that client, then pumps a Windows
 * Forms message loop. Exceptions are logged and give exit code 1; otherwise the container is
 * disposed and 0 is returned.
 */
using Microsoft.Practices.Unity;
using NLog;
using GarmeVan.Base;
using System;
using System.Windows.Forms;
using GarmeVan.Core;

namespace GarmeVan.ContentServiceClient
{
    class Program : IDisposable
    {
        private IUnityContainer container;
        private ContentServiceClient contentServiceClient;

        private Type[] moduleTypes = new[]
        {
            typeof(Module),
        };

        public Program(Logger logger)
        {
            container = Modules.InitializeModules(moduleTypes);
            container.RegisterInstance(logger);
            // Container-controlled lifetime makes every Resolve of the client return the same
            // instance.
            container.RegisterType<ContentServiceClient>(new ContainerControlledLifetimeManager());
            contentServiceClient = container.Resolve<ContentServiceClient>();
        }

        [STAThread]
        static int Main(string[] args)
        {
            Logger logger = LogManager.GetLogger("GarmeVanNG.ContentServiceClient");
            try
            {
                logger.Debug("Starting");
                using (new Program(logger))
                {
                    // With no form given, the loop runs until Application.Exit is called.
                    Application.Run();
                    logger.Debug("Exiting");
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(ex.Message, ex);
                return 1;
            }
            return 0;
        }

        public void Dispose()
        {
            container.Dispose();
        }
    }
}
