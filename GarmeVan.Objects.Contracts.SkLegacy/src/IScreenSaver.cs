/*
 * Declares the RPC interface for querying, starting and stopping the screen saver. It also changes
 * the idle time and registers callbacks for when the screen saver begins and ends.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.screenSaver")]
    public interface IScreenSaver
    {
        bool isScreenSaverRunning();
        void onScreenSaverBegin(int callbackID);
        void onScreenSaverEnd(int callbackID);
        void start();
        void stop();
        void changeIdleTime(ulong idleTime);
    }
}
