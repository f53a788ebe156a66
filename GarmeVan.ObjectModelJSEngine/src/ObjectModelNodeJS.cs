/*
 * Node.js variant of the object-model engine. Its constructor first builds the child container and
 * the object model, then resolves a NodeJSJavaScriptEngine (which starts the Node.js process), and
 * finally wires RPC calls to that engine.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Core.Contracts;

using System;

namespace GarmeVan.ObjectModelJSEngine
{
    public class ObjectModelNodeJS : ObjectModelJSEngine, IDisposable
    {
        NodeJSJavaScriptEngine nodeJSEngine;

        public ObjectModelNodeJS(IUnityContainer container, string startScript, bool scriptDebuggingEnabled, int debugPort, string commandLine, Action<int> exitHandler, IGarmeVanLegacy garmeVanLegacy)
            : base(container, garmeVanLegacy)
        {
            CreateChildContainerAndDispatcher();
            // The engine is resolved from the parent container that was passed in, and the launch
            // settings are given as name-matched overrides.
            nodeJSEngine = container.Resolve<NodeJSJavaScriptEngine>(new ParameterOverride("startScript", startScript), new ParameterOverride("scriptDebuggingEnabled", scriptDebuggingEnabled), new ParameterOverride("debugPort", debugPort), new ParameterOverride("exitHandler", exitHandler), new ParameterOverride("commandLine", commandLine));
            // Until Init runs, OnRpcCall is unset, so RPC messages from the just-started process
            // are ignored.
            Init(nodeJSEngine);
        }

        public override int ID
        {
            get { return 0; }
        }
    }
}
