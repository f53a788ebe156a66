/*
 * Routes device data from the host to listeners keyed by device name. RegisterDeviceData records a
 * listener and asks the host to register the device. The one DataReceived handler, hooked up in
 * the constructor, then hands each incoming value to every listener whose key matches. SendData
 * goes straight to the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's attached devices: data from a registered device goes to its listeners.</summary>
    public class Devices : IDevices
    {
        private readonly IGarmeVanLegacy legacy;
        private readonly List<KeyValuePair<string, Action<string, string>>> listeners = new List<KeyValuePair<string, Action<string, string>>>();

        public Devices(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
            legacy.Tell(o => o.Devices.DataReceived += new Action<string, string>(OnDataReceived));
        }

        public void RegisterDeviceData(string device, Action<string, string> onValue)
        {
            lock (listeners)
            {
                listeners.Add(new KeyValuePair<string, Action<string, string>>(device, onValue));
            }
            legacy.Tell(o => o.Devices.Register(device));
        }

        public void SendData(string device, string data)
        {
            legacy.Tell(o => o.Devices.SendData(device, data));
        }

        private void OnDataReceived(string device, string value)
        {
            List<Action<string, string>> onValues;
            lock (listeners)
            {
                // Keys are compared with ==, so the match is ordinal and case-sensitive. Each
                // matching entry is called, so registering one device twice delivers every value
                // twice. The listeners are copied under the lock and called after it is released,
                // so a listener can call RegisterDeviceData without changing the list while it is
                // being enumerated.
                onValues = listeners.Where(l => l.Key == device).Select(l => l.Value).ToList();
            }
            foreach (var onValue in onValues)
            {
                onValue(device, value);
            }
        }
    }
}
