/*
 * Runs script text and exposes a string-to-string RPC callback.
 */
using System;
namespace GarmeVan.WebView.Contracts
{
    public interface IJavaScriptEngine
    {
        System.Func<string, string> OnRpcCall { get; set; }
        void ExecuteScript(string script);
    }
}
