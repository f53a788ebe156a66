/*
 * Lets script code log off, shut down or restart by forwarding each call to the core system
 * service's Logoff, Shutdown or Restart method.
 */
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects
{
    public class SystemModule : ISystem
    {
        private GarmeVan.Core.Contracts.ISystem system;

        public SystemModule(GarmeVan.Core.Contracts.ISystem system)
        {
            this.system = system;

        }

        public void logoff()
        {
            this.system.Logoff();
        }

        public void shutdown()
        {
            this.system.Shutdown();
        }

        public void restart()
        {
            this.system.Restart();
        }
    }
}
