/*
 * Device data exchange: RegisterDeviceData subscribes a callback to one device's values, and
 * SendData writes data to a device.
 */
using System;

namespace GarmeVan.Core.Contracts.SkLegacy
{
    public interface IDevices
    {
        /// <param name="onValue">Called with (device, value).</param>
        void RegisterDeviceData(string device, Action<string, string> onValue);

        void SendData(string device, string data);
    }
}
