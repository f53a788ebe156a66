/*
 * Defines an engine bound to an object model that answers RPC messages given as strings. It also
 * defines a factory that builds such engines from a start script and a factory that builds
 * object-model web views for a chosen browser type.
 */
using GarmeVan.Objects.Contracts;
using GarmeVan.WebView.Contracts;
using System;

namespace GarmeVan.ObjectModelJSEngine.Contracts
{
    public interface IObjectModelJSEngine
    {
        int ID { get; }
        IObjectModel ObjectModel { get; }

        string HandleRpcCall(string rpcMessage);
    }

    public interface IObjectModelNodeJSFactory
    {
        IObjectModelJSEngine Create(string startScript, int id, bool debugScript, int debugPort, string commandLine, Action<int> exitHandler);
    }

    public interface IObjectModelWebView : IObjectModelJSEngine, IWebView
    {
        /// <summary>
        /// Redeclared with new so that ID is not ambiguous, since both IObjectModelJSEngine and
        /// IWebView declare an ID.
        /// </summary>
        new int ID { get; }
        BrowserType BrowserType { get; }
        IWebView WebView { get; }
    }

    public interface IObjectModelWebViewFactory
    {
        IObjectModelWebView Create(BrowserType browserType, WebViewCreationParams parameters);
    }
}
