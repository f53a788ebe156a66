/*
 * Declares the RPC contract for the CEF side: calls by method name with JSON arguments, a
 * name-keyed table of handlers for incoming messages, and responses keyed by message id.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace GarmeVan.WebView.Contracts
{
    public interface ICefRPCCommands : IDisposable
    {
        /// <summary>
        /// The caller supplies defaultValue, whose type also fixes T for the result.
        /// </summary>
        T ExecuteMethod<T>(string method, T defaultValue, params JToken[] args);

        void ExecuteMethodIgnoreResult(string name, params JToken[] args);

        Dictionary<string, ICefRPCMethodHandler> MessageHandlers { get; }

        ICancelRequestHandler CancelRequestHandler { get; }

        void HandleIncomingMessage(string message);

        void SendResponse(string messageId, JToken result);

        void SendFailureResponse(string messageId, string error);
    }

    public interface ICefRPCMethodHandler
    {
        void Perform(string messageId, JArray args);
    }

    public interface ICancelRequestHandler : ICefRPCMethodHandler, IDisposable
    {
        /// <summary>
        /// Requests are keyed by a string id, each with an Action to run.
        /// </summary>
        void RegisterCancelableRequest(string requestId, Action action);

        void UnregisterCancelableRequest(string requestId);
    }

    public interface ICefAppCommands : ICefRPCCommands, IDisposable
    {
        int CreateView();

        void CancelDownload(int id);
    }
}
