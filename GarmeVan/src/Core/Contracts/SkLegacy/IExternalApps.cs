/*
 * Runs an external program by path, optionally activating it when already running; TryRunLegacy
 * returns success.
 */
namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IExternalApps
    {
        void Run(string path, bool activateWhenRunning);

        bool TryRunLegacy(string path, bool activateWhenRunning);
    }
}
