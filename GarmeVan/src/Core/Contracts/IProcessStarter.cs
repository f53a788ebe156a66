/*
 * Child process wrapper; WebViewAppModule starts CefApp with StartProcess, whose onExit receives
 * the exit code, and calls TerminatesProcess when startup fails or on disposal.
 */
using System;
using System.Diagnostics;

namespace GarmeVan.Core.Contracts
{
    public interface IProcessStarter
    {
        event Action<string> StandardOutLineEmitted;

        int NextId { get; }

        Process ChildProcess { get; }

        void StartProcess(string fileName, string arguments, string workingDirectory, Action<int> onExit);

        void WriteLineToStandardInput(string line);

        void TerminatesProcess();
    }
}
