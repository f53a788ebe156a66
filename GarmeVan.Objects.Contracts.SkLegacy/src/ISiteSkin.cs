/*
 * Declares the RPC interface for reading and setting whether the taskbar is visible.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.siteSkin")]
    public interface ISiteSkin
    {
        bool getTaskbarVisible();
        void setTaskbarVisible(bool visible);
    }
}
