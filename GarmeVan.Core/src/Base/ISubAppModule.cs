/*
 * A disposable module that exposes an exit request and the exit code to return.
 */
using System;

namespace GarmeVan.Base
{
    public interface ISubAppModule : IDisposable
    {
        bool ShouldExit { get; }

        int ExitCode { get; }
    }
}
