/*
 * Declares the RPC interface system.windows.skLegacy.devices, which registers device-data
 * listeners and sends data to named devices.
 */
using Dralevio.JsonRPC;

#pragma warning disable 67,649

namespace GarmeVan.Objects.Contracts.SkLegacy
{
    [RPCInterface("system.windows.skLegacy.devices")]
    public interface IDevices
    {
        void registerDeviceDataReceivedListener(int handle);
        void registerForDeviceData(string deviceName);
        void sendData(string deviceName, string data);
    }
}
