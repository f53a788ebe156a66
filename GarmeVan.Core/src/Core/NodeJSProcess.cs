/*
 * Runs the machine's node with a start script: node [--inspect=<debugPort>] <startScript>
 * <commandLine>, in the current directory. Each stdout line goes to MessageReceived; SendMessage
 * writes one line to node's stdin; the exit handler gets node's exit code.
 */
using GarmeVan.Core.Contracts;
using System;
using System.IO;

namespace GarmeVan.Core
{
    public class NodeJSProcess : INodeJSProcess
    {
        private readonly IProcessStarter process;

        public NodeJSProcess(IProcessStarter process)
        {
            this.process = process;
            this.process.StandardOutLineEmitted += line => MessageReceived?.Invoke(line);
        }

        public Action<string> MessageReceived { get; set; }

        public void Start(string startScript, bool scriptDebuggingEnabled, int debugPort, string commandLine, Action<int> exitHandler)
        {
            var args = (scriptDebuggingEnabled ? "--inspect=" + debugPort + " " : "") + "\"" + startScript + "\" " + commandLine;
            Environment.SetEnvironmentVariable("NODE_PATH", Path.Combine(Path.GetDirectoryName(typeof(NodeJSProcess).Assembly.Location), "assets", "node_modules"));
            process.StartProcess("node", args, Directory.GetCurrentDirectory(), exitHandler);
        }

        public void SendMessage(string line)
        {
            process.WriteLineToStandardInput(line);
        }

        public void Terminate()
        {
            process.TerminatesProcess();
        }
    }
}
