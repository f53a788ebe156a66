/*
 * Receives every line the Chromium process writes to standard output and routes the ones meant for
 * this view. Object-model calls go to the web view and are answered directly, while view messages
 * go to ViewCommands. Lines that arrive before NotifyWebIdReceived are held in a queue and
 * replayed in order once it is called. The class also builds the JSON request and result texts
 * that the command classes write back to the process.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarmeVan.WebView.Messages
{
    class WebViewMessageHandler : IDisposable
    {
        public ViewCommands ViewCommands { get; private set; }

        public const string rpcObjectModelPrefix = "C4A8EF1F0:";
        public const string rpcCefViewPrefix = "BDF64H7F8:";
        public const string rpcCefAppCommandPrefix = "GDF9fFH65:";

        /// <summary>
        /// The queue is guarded by one lock together with hasWebId, so a line is either queued or
        /// handled and cannot be lost between the check and the flag being set.
        /// </summary>
        Queue<string> pendingViewMessages = new Queue<string>();

        WebViewDispatcherEnvironment webViewDispatcherEnvironment;
        IUnityContainer container;
        ChromiumWebView webView;
        IProcessStarter cefProcess;
        bool hasWebId;
        Action<string> lineEmitted;

        public WebViewMessageHandler(
            IUnityContainer container, ChromiumWebView webView, IProcessStarter cefProcess, WebViewDispatcherEnvironment webViewDispatcherEnvironment)
        {
            this.webViewDispatcherEnvironment = webViewDispatcherEnvironment;
            this.container = container;
            this.webView = webView;
            this.cefProcess = cefProcess;

            Init();
        }

        public void NotifyWebIdReceived()
        {
            lock(pendingViewMessages)
            {
                hasWebId = true;

                // The queue is drained on the caller's thread while the lock is held. Lines that
                // arrive meanwhile wait on the lock and are handled after the queued ones.
                while(pendingViewMessages.Count > 0)
                {
                    HandleViewMessage(pendingViewMessages.Dequeue());
                }
            }
        }

        private void Init()
        {
            ViewCommands = new ViewCommands(container, cefProcess, webView);
            AttachMessageHandler();
        }

        private void AttachMessageHandler()
        {
            // The subscribed handler blocks until the startup event is set, then hands each line
            // to the thread pool. Lines are therefore handled concurrently and not necessarily in
            // the order they were emitted.
            cefProcess.StandardOutLineEmitted += lineEmitted = message =>
                {
                    webViewDispatcherEnvironment.StartupEvent.WaitOne();
                    Task.Run(() => HandleIncomingRPCMessage(message));
                };
        }

        private void HandleIncomingRPCMessage(string message)
        {
            const string rpc_prefix = rpcCefViewPrefix;

            // A line shorter than a prefix cannot carry one; this check also keeps the later
            // Substring by prefix length in range.
            if (message == string.Empty || message.Length < rpc_prefix.Length)
            {
                return;
            }

            var hasObjectModelPrefix = message.StartsWith(rpcObjectModelPrefix);
            var hasCefViewPrefix = message.StartsWith(rpcCefViewPrefix);
            // CefRPC can currently not occour (because there are no messages not related to a cefview instance)
            var hasCefAppCommandsPrefix = message.StartsWith(rpcCefAppCommandPrefix);

            // Only object-model and view lines go on; app-command lines and unprefixed lines are
            // dropped here.
            if (!hasObjectModelPrefix && !hasCefViewPrefix)
            {
                return;
            }
            
            lock(pendingViewMessages)
            {
                if (!hasWebId)
                {
                    pendingViewMessages.Enqueue(message);
                    return;
                }
            }

            HandleViewMessage(message);
        }

        private void HandleViewMessage(string message)
        {
            // The view prefix length works for both kinds of line because the object-model prefix
            // has the same length.
            const string rpc_prefix = rpcCefViewPrefix;

            var messageWithoutPrefix = message.Substring(rpc_prefix.Length);

            var hasObjectModelPrefix = message.StartsWith(rpcObjectModelPrefix);
            var hasCefViewPrefix = message.StartsWith(rpcCefViewPrefix);

            // For a line whose remainder is "3:{...}", the id is 3 and the payload is "{...}".
            // Lines addressed to any other view id are ignored.
            var viewId = ExtractViewId(messageWithoutPrefix);
            messageWithoutPrefix = StripViewId(messageWithoutPrefix);

            if (!IsViewIdValid(viewId))
            {
                return;
            }

            if (message.StartsWith(rpcObjectModelPrefix))
            {
                HandleIncomingObjectModelMesssage(messageWithoutPrefix);
            }
            else if (message.StartsWith(rpcCefViewPrefix))
            {
                ViewCommands.HandleIncomingMessage(messageWithoutPrefix);
            }
        }

        private string StripViewId(string messageWithoutPrefix)
        {
            return messageWithoutPrefix.Substring(messageWithoutPrefix.IndexOf(":") + 1);
        }
        
        /// <summary>
        /// Returns -1 when there is no colon; a non-numeric id makes Int32.Parse throw.
        /// </summary>
        private int ExtractViewId(string messageWithoutPrefix)
        {
            var idDelimiterIdx = messageWithoutPrefix.IndexOf(":");

            if (idDelimiterIdx < 0)
            {
                return -1;
            }

            return Int32.Parse(messageWithoutPrefix.Substring(0, idDelimiterIdx));
        }

        private bool IsViewIdValid(int viewId)
        {
            return viewId == webView.ID;
        }

        private void HandleIncomingObjectModelMesssage(string messageWithoutPrefix)
        {
            // The web view's reply is written back with the object-model prefix and this view's
            // id, the same layout the incoming line had.
            var response = webView.OnRpcCall(messageWithoutPrefix);

            response = rpcObjectModelPrefix + webView.ID.ToString() + ":" + response;
            cefProcess.WriteLineToStandardInput(response);
        }

        internal static string GetJsonResult(Newtonsoft.Json.Linq.JToken resultObject, string id)
        {
            var obj = new JObject();
            obj["id"] = id;
            obj["result"] = resultObject;
            return JsonConvert.SerializeObject(obj);
        }

        public class Command
        {
            public int MessageId;
            public string Request;
        }

        /// <summary>
        /// Takes the next id from the process starter and writes it into the request as a string.
        /// The numeric id is returned alongside the request so a caller can wait for the matching
        /// reply.
        /// </summary>
        internal static Command GetJsonRpcCommand(IProcessStarter cefProcess, string functionName, params JToken[] args)
        {
            var messageId = cefProcess.NextId;
            var methodObj = new JObject { ["id"] = messageId.ToString(), ["method"] = functionName, ["params"] = new JArray(args) };
            var request = JsonConvert.SerializeObject(methodObj);
            return new Command
            {
                MessageId = messageId,
                Request = request
            };
        }

        public void Dispose()
        {
            cefProcess.StandardOutLineEmitted -= lineEmitted;
            this.ViewCommands.Dispose();
        }
    }
}
