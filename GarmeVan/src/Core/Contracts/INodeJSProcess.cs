/*
 * Node.js child process: Start runs a script with debug options and an exit callback; SendMessage
 * and MessageReceived exchange strings.
 */
using System;

namespace GarmeVan.Core.Contracts
{
    public interface INodeJSProcess
    {
        Action<string> MessageReceived { get; set; }

        void Start(string startScript, bool scriptDebuggingEnabled, int debugPort, string commandLine, Action<int> exitHandler);

        void SendMessage(string message);

        void Terminate();
    }
}
