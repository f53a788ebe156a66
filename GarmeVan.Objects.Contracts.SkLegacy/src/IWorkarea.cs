/*
 * Declares a JSON-RPC interface that returns the work area as a LegacyRect and has a void call
 * taking an integer callback ID.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.workarea")]
    public interface IWorkarea
    {
        void onWorkAreaChanged(int callbackID);
        LegacyRect workArea();
    }
}
