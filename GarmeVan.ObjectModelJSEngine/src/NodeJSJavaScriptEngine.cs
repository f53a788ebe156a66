/*
 * Bridges a Node.js process and the host. Incoming messages that carry the RPC marker have the
 * marker stripped and are passed to OnRpcCall, and the result is sent back under the same marker.
 * ExecuteScript sends script text under a second marker through the dispatcher. The message
 * handler is attached before Start, so messages sent as soon as the process starts already reach
 * it.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts;
using System;

namespace GarmeVan.ObjectModelJSEngine
{
    public class NodeJSJavaScriptEngine : IJavaScriptEngine
    {
        private INodeJSProcess nodeProcess;
        private IDispatcher dispatcher;
        private string rpcMessagePrefix = "C4A8EF1F0:";
        private string rpcExecuteScriptPrefix = "EB03C5127:";

        public NodeJSJavaScriptEngine(IDispatcher dispatcher, string startScript, INodeJSProcess nodeProcess, bool scriptDebuggingEnabled, int debugPort, string commandLine, Action<int> exitHandler)
        {
            this.dispatcher = dispatcher;
            this.nodeProcess = nodeProcess;
            this.nodeProcess.MessageReceived = (message) =>
            {
                // Messages without the RPC marker, or any message that arrives while OnRpcCall is
                // unset, are dropped and get no reply.
                if (OnRpcCall != null && message.StartsWith(rpcMessagePrefix))
                {
                    message = message.Substring(rpcMessagePrefix.Length);
                    string result = OnRpcCall(message);
                    // The reply carries the same marker as the request: an incoming marker plus
                    // payload produces the marker plus whatever OnRpcCall returned.
                    result = rpcMessagePrefix + result;
                    this.nodeProcess.SendMessage(result);
                }
            };

            this.nodeProcess.Start(startScript, scriptDebuggingEnabled, debugPort, commandLine, exitHandler);
        }

        public Func<string, string> OnRpcCall
        {
            get;
            set;
        }

        public void ExecuteScript(string script)
        {
            // BeginInvoke queues the send on the dispatcher and returns at once, so the caller
            // never waits for the message to go out.
            dispatcher.BeginInvoke(new Action(() =>
                nodeProcess.SendMessage(rpcExecuteScriptPrefix + script)));
        }

    }
}
