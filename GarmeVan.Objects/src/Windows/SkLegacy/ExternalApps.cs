/*
 * Forwards requests to launch external applications to the core legacy service, passing the path
 * and the activate-when-running flag through unchanged.
 */
using GarmeVan.Objects.Contracts;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class ExternalApps : Contracts.SkLegacy.IExternalApps
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IExternalApps externalApps;
        private Core.Contracts.IEventHub eventHub;

        public ExternalApps(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.IExternalApps externalApps, Core.Contracts.IEventHub eventHub)
        {
            this.eventHub = eventHub;
            this.objectModel = objectModel;
            this.externalApps = externalApps;
        }

        public void run(string path, bool activateWhenRunning)
        {
            externalApps.Run(path, activateWhenRunning);
        }

        /// <summary>
        /// The boolean comes straight from the core TryRunLegacy; this wrapper adds no handling of
        /// its own, so any exception from that call reaches the caller.
        /// </summary>
        public bool tryRunLegacy(string path, bool activateWhenRunning)
        {
            return externalApps.TryRunLegacy(path, activateWhenRunning);
        }
    }
}
