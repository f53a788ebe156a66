/*
 * Declares the RPC interface for starting a program by path, plus a legacy attempt that reports
 * whether it succeeded.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.externalApps")]
    public interface IExternalApps
    {
        void run(string path, bool activateWhenRunning);
        bool tryRunLegacy(string path, bool activateWhenRunning);
    }
}
