using System;
using GarmeVan.Core.Contracts.SkLegacy;

namespace GarmeVan.Core
{
    /// <summary>The host's attached devices; none here.</summary>
    public class Devices : IDevices
    {
        public void RegisterDeviceData(string device, Action<string, string> onValue)
        {
        }

        public void SendData(string device, string data)
        {
        }
    }
}
