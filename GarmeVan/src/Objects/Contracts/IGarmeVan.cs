/*
 * RPC interface system.garmeVan: session actions (logout, quit, restart,
 * showPasswordDialogOrQuit), directory and version queries, sending custom commands, and paired
 * register/unregister calls for ESC gesture, quit, reset, device data and custom command
 * listeners, each identified by an int handle.
 */
using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts
{
    [RPCInterface("system.garmeVan")]
    public interface IGarmeVan
    {
        void logout();
        void quit();
        void restart();
        void showPasswordDialogOrQuit();
        void registerEscGestureListener(int handle);
        void unregisterEscGestureListener(int handle);
        void registerQuitListener(int handle);
        void unregisterQuitListener(int handle);
        void registerResetListener(int handle);
        void unregisterResetListener(int handle);
        void registerDeviceDataListener(int handle);
        void unregisterDeviceDataListener(int handle);
        string garmeVanDirectory();
        string getVersionName();
        void registerCustomCommandListener(int handle);
        void unregisterCustomCommandListener(int handle);
        void sendCustomCommand(string command, string argument);
    }
}
