/*
 * Base of the JSON-RPC channel to the Chromium process. Each incoming line is parsed and either
 * dispatched as a request to the handler chosen by method name, or offered as a response to
 * callers waiting in ExecuteMethod. Outgoing requests and replies go to the process's standard
 * input, prefixed with the MessagePrefix that each subclass supplies. A cancelRequest handler is
 * always registered. Dispose cancels pending waits and disposes the handlers, after which
 * ExecuteMethod returns its default at once.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GarmeVan.WebView.Messages
{
    abstract class CefRPCCommands : ICefRPCCommands
    {
        IProcessStarter cefProcess;

        protected abstract string MessagePrefix { get; }

        private Dictionary<string, ICefRPCMethodHandler> messageHandlers;

        private List<JsonResponseHandler> responseHandlers = new List<JsonResponseHandler>();

        public CefRPCCommands(IUnityContainer container, IProcessStarter cefProcess)
        {
            this.cefProcess = cefProcess;

            // Created before the table so it can be the table's first entry; subclasses add
            // further handlers through MessageHandlers.
            this.CancelRequestHandler = new CancelRequestHandler(container, this);

            messageHandlers = new Dictionary<string, ICefRPCMethodHandler>()
            {
                { "cancelRequest", this.CancelRequestHandler },
            };
        }

        public ICancelRequestHandler CancelRequestHandler { get; private set; }

        public Dictionary<string, ICefRPCMethodHandler> MessageHandlers
        {
            get { return messageHandlers; }
        }

        public void HandleIncomingMessage(string message)
        {
            var messageObj = JObject.Parse(message);

            // An object with a method member is a request from the process; anything else is taken
            // as a response to one of this channel's requests.
            if (messageObj["method"] != null)
            {
                HandleRequest(messageObj);
            }
            else
            {
                HandleResponse(messageObj);
            }
        }

        private void HandleResponse(JObject messageObj)
        {
            lock (responseHandlers)
            {
                // Each waiting handler is asked in turn, stopping at the first whose
                // TryProvideResponse returns true. A response that no handler takes is dropped.
                foreach (var handler in responseHandlers)
                {
                    if (handler.TryProvideResponse(messageObj))
                    {
                        break;
                    }
                }
            }
        }

        private void HandleRequest(JObject messageObj)
        {
            var messageId = messageObj.Value<string>("id");
            var method = messageObj.Value<string>("method");

            ICefRPCMethodHandler methodHandler;
            if (messageHandlers.TryGetValue(method, out methodHandler))
            {
                try
                {
                    // Only COM exceptions become a failure reply here. Any other exception from a
                    // handler leaves this method and no reply is sent for it.
                    methodHandler.Perform(messageId, messageObj.Value<JArray>("params"));
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    SendFailureResponse(messageId, "COM error.");
                }
            }
            else
            {
                SendFailureResponse(messageId, "No method found.");
            }
        }

        public void SendResponse(string messageId, JToken result)
        {
            // Requests without an id expect no reply, so nothing is written.
            if (string.IsNullOrEmpty(messageId))
            {
                return;
            }

            var msg = WebViewMessageHandler.GetJsonResult(result, messageId);
            msg = MessagePrefix + msg;
            cefProcess.WriteLineToStandardInput(msg);
        }

        public void SendFailureResponse(string messageId, string error)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                return;
            }

            var obj = new JObject();
            obj["id"] = messageId;
            obj["error"] = error;
            var msg = JsonConvert.SerializeObject(obj);
            msg = MessagePrefix + msg;
            cefProcess.WriteLineToStandardInput(msg);
        }

        public void ExecuteMethodIgnoreResult(string name, params JToken[] args)
        {
            cefProcess.WriteLineToStandardInput(MessagePrefix + WebViewMessageHandler.GetJsonRpcCommand(cefProcess, name, args).Request);
        }

        public T ExecuteMethod<T>(string method) => ExecuteMethod(method, default(T));

        public T ExecuteMethod<T>(string method, T defaultValue, params JToken[] args)
        {
            var command = WebViewMessageHandler.GetJsonRpcCommand(cefProcess, method, args);
            var messageId = command.MessageId;

            var responseHandler = new JsonResponseHandler(messageId);

            JObject jsonResult;

            // The handler is registered before the request is written, so a reply that comes back
            // immediately still finds it. The disposed check shares this lock with Dispose, so
            // once Dispose has run no new handler is registered.
            lock (responseHandlers)
            {
                if (disposed)
                {
                    var response = new JObject();
                    response["id"] = messageId;
                    response["error"] = "Operation canceled.";
                    return GenerateReponse(defaultValue, response);
                }

                responseHandlers.Add(responseHandler);
            }

            cefProcess.WriteLineToStandardInput(MessagePrefix + command.Request);

            // Blocks the calling thread until the response handler yields a response object.
            jsonResult = responseHandler.WaitForResponse();

            lock (responseHandlers)
            {
                responseHandlers.Remove(responseHandler);
            }

            return GenerateReponse(defaultValue, jsonResult);
        }

        /// <summary>
        /// Returns the default for an error or a missing result. Converts an array result with
        /// ToObject when T is an array type, and otherwise uses Value&lt;T&gt;. For example,
        /// {"id":"7","result":3} with T int gives 3, while {"id":"7","error":"No method found."}
        /// gives the default.
        /// </summary>
        static T GenerateReponse<T>(T defaultValue, JObject response)
        {
            if ((string)response["error"] != null)
            {
                return defaultValue;
            }

            if (response["result"] == null)
            {
                return defaultValue;
            }

            if (response["result"].Type == JTokenType.Array && typeof(T).IsArray)
            {
                return ((JArray)response["result"]).ToObject<T>();
            }

            return response["result"].Value<T>();
        }

        bool disposed;

        /// <summary>
        /// Pending waits are cancelled and the flag is set under the same lock ExecuteMethod uses.
        /// Disposable handlers are then disposed; for the cancel-request handler this runs its
        /// pending cancel actions. Finally the table is cleared, so later requests get "No method
        /// found."
        /// </summary>
        public void Dispose()
        {
            lock (responseHandlers)
            {
                foreach (var handler in responseHandlers)
                {
                    handler.Cancel();
                }
                disposed = true;
            }
            lock (messageHandlers)
            {
                foreach (var handler in messageHandlers.Values)
                {
                    var disposable = handler as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                messageHandlers.Clear();
            }
        }
    }
}
