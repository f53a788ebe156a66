/*
 * Builds ObjectModelNodeJS instances through the Unity container and records each one in the
 * global resource manager under the caller's id. The per-instance launch settings are passed as
 * overrides, and the container supplies the remaining constructor arguments.
 */
using Microsoft.Practices.Unity;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.Objects.Contracts;
using System;

namespace GarmeVan.ObjectModelJSEngine
{
    public class ObjectModelNodeJSFactory : IObjectModelNodeJSFactory
    {
        IUnityContainer container;
        IGlobalResourceManager resources;

        public ObjectModelNodeJSFactory(IUnityContainer container, IGlobalResourceManager resources)
        {
            this.container = container;
            this.resources = resources;
        }

        public IObjectModelJSEngine Create(string startScript, int id, bool scriptDebuggingEnabled, int debugPort, string commandLine, Action<int> exitHandler)
        {
            // ParameterOverride matches constructor parameters by name, so renaming a parameter of
            // ObjectModelNodeJS silently stops its override from applying.
            var objectModelNodeJS = container.Resolve<ObjectModelNodeJS>(new ParameterOverride("startScript", startScript), new ParameterOverride("scriptDebuggingEnabled", scriptDebuggingEnabled), new ParameterOverride("debugPort", debugPort), new ParameterOverride("exitHandler", exitHandler), new ParameterOverride("commandLine", commandLine));
            // The entry is keyed by the id passed in, not by the engine's own ID, which is always
            // 0.
            resources.Add(id, objectModelNodeJS);
            return objectModelNodeJS;
        }
    }
}
