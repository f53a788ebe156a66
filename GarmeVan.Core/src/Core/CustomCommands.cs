/*
 * Bridges custom commands between this process and the legacy host in both directions. The
 * constructor subscribes once to the host object's CustomCommandReceived and re-raises each
 * command as this class's event, and SendCustomCommand passes outgoing commands on. Both run on
 * the host's COM thread through Tell, and without a host neither does anything.
 */
using System;
using GarmeVan.Core.Contracts;

namespace GarmeVan.Core
{
    /// <summary>Commands to the host, and those the host receives.</summary>
    public class CustomCommands : ICustomCommands
    {
        private readonly IGarmeVanLegacy legacy;

        public event Action<string, string> CustomCommandReceived;

        public CustomCommands(IGarmeVanLegacy legacy)
        {
            this.legacy = legacy;
            legacy.Tell(o => o.CustomCommandReceived += new Action<string, string>((command, argument) => CustomCommandReceived?.Invoke(command, argument)));
        }

        public void SendCustomCommand(string command, string argument)
        {
            legacy.Tell(o => o.SendCustomCommand(command, argument));
        }
    }
}
