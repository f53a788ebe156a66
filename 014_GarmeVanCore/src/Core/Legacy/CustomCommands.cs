using System;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>Commands to the host; the host sends none back here.</summary>
    public class CustomCommands : ICustomCommands
    {
        private readonly IGarmeVanLegacy legacy;

        public event Action<string, string> CustomCommandReceived;

        public CustomCommands(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
        }

        public void SendCustomCommand(string command, string argument)
        {
            legacy.Tell(o => o.SendCustomCommand(command, argument));
        }
    }
}
