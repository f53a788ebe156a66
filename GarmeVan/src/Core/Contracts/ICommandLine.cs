/*
 * Process arguments as a name/value dictionary; WebViewAppModule edits the returned dictionary
 * before forwarding it to CefApp.
 */
using System.Collections.Generic;

namespace GarmeVan.Core.Contracts
{
    public interface ICommandLine
    {
        Dictionary<string, string> GetArguments();

        T GetArgument<T>(string name);
    }
}
