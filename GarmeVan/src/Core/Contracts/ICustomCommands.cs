/*
 * Custom command channel: SendCustomCommand sends a command/argument pair, and
 * CustomCommandReceived raises incoming pairs.
 */
using System;

namespace GarmeVan.Core.Contracts
{
    public interface ICustomCommands
    {
        event Action<string, string> CustomCommandReceived;

        void SendCustomCommand(string command, string argument);
    }
}
