using GarmeVan.Core.Contracts;
using System.Diagnostics;

namespace GarmeVan.Core
{
    /// <summary>
    /// Debug lines go to Trace (the debugger output on Windows) with the SKNG: prefix the
    /// launcher keeps; stdout is left to the line protocol.
    /// </summary>
    public class DebugConsoleOutput : IDebugConsoleOutput
    {
        public void WriteLine(string text)
        {
            Trace.WriteLine("SKNG: " + text);
        }
    }
}
