/*
 * Connects the object model to the core device service. Each name given to registerForDeviceData
 * is registered with that service along with onValueChanged. Every value the service reports then
 * goes, with its device id, to objectModel.InvokeCallback together with the handles collected by
 * registerDeviceDataReceivedListener. sendData passes straight through to the service.
 */
using System;
using GarmeVan.Objects.Contracts;
using GarmeVan.Objects.Contracts.SkLegacy;
using System.Collections.Generic;

namespace GarmeVan.Objects.Windows.SkLegacy
{
    public class Devices : IDevices, IDisposable
    {
        private Contracts.IObjectModel objectModel;
        private Core.Contracts.SkLegacy.IDevices devices;

        private List<string> registeredDeviceNames = new List<string>();
        private List<Int32> registerDeviceDataCallbacks = new List<int>();

        public Devices(Contracts.IObjectModel objectModel, Core.Contracts.SkLegacy.IDevices devices)
        {
            this.objectModel = objectModel;
            this.devices = devices;
        }

        public void registerDeviceDataReceivedListener(Int32 handle)
        {
            registerDeviceDataCallbacks.Add(handle);
        }

        public void registerForDeviceData(string deviceName)
        {
            lock (registeredDeviceNames)
            {
                registeredDeviceNames.Add(deviceName);
                devices.RegisterDeviceData(deviceName, onValueChanged);
            }
        }

        public void sendData(string deviceName, string data)
        {
            devices.SendData(deviceName, data);
        }

        private void onValueChanged(string deviceId, string value)
        {
            // The live handle list is passed. A handle added after a device was registered
            // therefore also gets that device's later values.
            objectModel.InvokeCallback(registerDeviceDataCallbacks, true, deviceId, value);
        }

        public void Dispose()
        {
        }
    }
}
