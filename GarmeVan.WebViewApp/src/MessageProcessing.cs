/*
 * Routes text lines between this process's input and output and a child CEF process. Lines read
 * from input are matched by prefix: main commands (quit, ping, navigate) are handled here or
 * forwarded, and script lines run on one object-model web view or on all of them. Prefixed lines
 * the child writes to its standard output are parsed as JSON requests. Popup creation and shutdown
 * are answered directly, and any other method goes to the app-command handler. The ready event
 * given to the "ready" handler decides whether a ping is passed to the child or answered at once.
 */
#pragma warning disable 1591

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Base.Contracts;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;
using GarmeVan.Core.Contracts.SkLegacy;
using GarmeVan.Objects.Contracts;
using GarmeVan.ObjectModelJSEngine;
using GarmeVan.ObjectModelJSEngine.Contracts;
using GarmeVan.WebView;
using GarmeVan.WebView.Contracts;
using GarmeVan.WebViewApp.AppMethods;

namespace GarmeVan.WebViewApp
{
    internal class MessageProcessing : IDisposable
    {
        /// <summary>
        /// Marks a main command line; the rest of the line is split on spaces into a command word
        /// and an optional argument.
        /// </summary>
        internal const string rpcWebAppCommandPrefix = "8A491A49C:";
        /// <summary>
        /// Marks JSON messages in both directions between this process and the child.
        /// </summary>
        internal const string rpcCefCommandPrefix = "GDF9fFH65:";
        /// <summary>
        /// Marks a script line; the text after it is the script, or the view-targeted form below.
        /// </summary>
        internal const string rpcExecuteScriptPrefix = "EB03C5127:";
        internal const string DEBUG_PREFIX = "SKNG:WebViewApp: ";
        /// <summary>
        /// Optional form after the script prefix: a decimal view id, a colon, then the script.
        /// </summary>
        internal const string rpcExecuteScriptOnViewPrefix = "ViewId:";
        private readonly IProcessStarter cefProcess;
        private readonly ICefAppCommands appCommands;
        private readonly IProcessInputHandler processInputHandler;
        private readonly IObjectModelWebViewFactory objectModelWebViewFactory;
        private readonly ManualResetEvent cefReadyEvent;
        private readonly IProgramFlow programFlow;
        /// <summary>
        /// Stays null until a quit command arrives.
        /// </summary>
        public string QuitReason = null;
        private readonly IGlobalResourceManager resources;

        public bool ShouldExit { get; private set; }

        /// <summary>
        /// Raised for a navigate command; the argument is the URL, or null when the command did not
        /// have exactly one argument.
        /// </summary>
        public event EventHandler<NavigateCommandEventArgs> OnNavigateCommand;

        public MessageProcessing(IUnityContainer container, IProcessStarter cefProcess, ManualResetEvent readyEvent)
        {
            cefReadyEvent = readyEvent;
            this.cefProcess = cefProcess;
            processInputHandler = container.Resolve<IProcessInputHandler>();
            programFlow = container.Resolve<IProgramFlow>();
            objectModelWebViewFactory = container.Resolve<IObjectModelWebViewFactory>();
            // The override hands this same child process to the app-command object, so its
            // requests and replies share the channel used below.
            appCommands = container.Resolve<ICefAppCommands>(new ParameterOverride("cefProcess", this.cefProcess));
            resources = container.Resolve<IGlobalResourceManager>();
            // Runs after appCommands is resolved, because it registers handlers on it.
            SetUpInputHandler(container);
        }

        private void SetUpInputHandler(IUnityContainer container)
        {
            // Handlers are keyed by the incoming method name; the ready event set here is what
            // MainPingCommand tests.
            appCommands.MessageHandlers.Add("ready", new SetEvent(container, appCommands, cefReadyEvent));
            appCommands.MessageHandlers.Add("pong", new RunAction(container, appCommands, SendPong));
            appCommands.MessageHandlers.Add("shutdown", new Shutdown(container, appCommands));
            // Each input line is tried as a main command first and as a script only if that fails;
            // the handler returns false in every case.
            processInputHandler.InputLineRead += (line) =>
            {
                if (!HandleExecuteMainCommand(line))
                {
                    HandleExecuteScriptCommand(line);
                }

                return false;
            };
            cefProcess.StandardOutLineEmitted += (message) =>
            {
                // Child output without the prefix is ignored.
                if (message.StartsWith(rpcCefCommandPrefix))
                {
                    HandleCefAppCommand(message);
                }
            };
        }

        private bool HandleExecuteMainCommand(string line)
        {
            if (line.StartsWith(rpcWebAppCommandPrefix))
            {
                // For example "quit error" after the prefix gives ["quit", "error"].
                var args = line.Substring(rpcWebAppCommandPrefix.Length).Split(' ');
                switch (args[0].ToLowerInvariant())
                {
                    case "quit":
                        {
                            // Only exactly two parts carry a reason. "quit" alone, or "quit a b",
                            // gives "normal", and a doubled space adds an empty part, so it also
                            // gives "normal".
                            MainQuitCommand(args.Length != 2 ? "normal" : args[1].ToLowerInvariant());
                        }
                        break;
                    case "ping":
                        MainPingCommand();
                        break;
                    case "navigate":
                        MainNavigateCommand(args.Length != 2 ? null : args[1]);
                        break;
                    default:
                        break;
                }
                // Any prefixed line counts as handled, even an unknown command, so it is never
                // tried as a script.
                return true;
            }
            return false;
        }

        private bool HandleExecuteScriptCommand(string line)
        {
            if (line.StartsWith(rpcExecuteScriptPrefix))
            {
                var script = line.Substring(rpcExecuteScriptPrefix.Length);
                if (script.StartsWith(rpcExecuteScriptOnViewPrefix))
                {
                    // A count of 2 keeps any later colons in the script: "7:f('a:b')" gives id 7
                    // and script "f('a:b')". The id must parse as an int or int.Parse throws.
                    var viewIdAndScript = script.Substring(rpcExecuteScriptOnViewPrefix.Length).Split(new[] { ':' }, 2);
                    var id = int.Parse(viewIdAndScript[0]);
                    script = viewIdAndScript[1];

                    // An unknown id, or a resource that is not a web view, consumes the line
                    // without running anything.
                    if (!(resources.Get(id) is IObjectModelWebView view))
                    {
                        return true;
                    }

                    (view.WebView as IJavaScriptEngine).ExecuteScript(script);
                }
                else
                {
                    // Without a view id, the script runs in every registered object-model web
                    // view.
                    foreach (var view in resources.GetAll<IObjectModelWebView>())
                    {
                        (view.WebView as IJavaScriptEngine).ExecuteScript(script);
                    }
                }

                return true;
            }
            return false;
        }

        private void HandleCefAppCommand(string message)
        {
            var json = message.Substring(rpcCefCommandPrefix.Length);
            var request = DeserializeJsonRequest(json);

            switch (request.method)
            {
                case "popupViewCreated":
                    {
                        dynamic response = new ExpandoObject();

                        response.id = request.id;

                        // Json.NET reads JSON integers as boxed longs, so they are unboxed as long
                        // before narrowing; casting the object straight to int would throw.
                        var viewId = (int)(long)request.@params[0];
                        var windowHandle = (int)(long)request.@params[1];

                        // The view is created before the reply is sent, and the reply carries the
                        // request id.
                        CreatePopupObjectModelWebView(viewId, windowHandle);

                        cefProcess.WriteLineToStandardInput(rpcCefCommandPrefix + JsonConvert.SerializeObject(response));
                        break;
                    }
                case "shutdown":
                    {
                        dynamic response = new ExpandoObject();

                        response.id = request.id;

                        // Shutdown is only acknowledged by echoing the request id.
                        cefProcess.WriteLineToStandardInput(rpcCefCommandPrefix + JsonConvert.SerializeObject(response));
                        break;
                    }
                default:
                    // Other methods get the JSON without its prefix.
                    appCommands.HandleIncomingMessage(json);
                    break;
            }
        }

        /// <summary>
        /// Scans every token, so property names are matched at any nesting depth, and a later match
        /// replaces an earlier one. ReadAsString turns a numeric id into its string form. Params
        /// are read only when they form an array, and each element token's value is collected.
        /// </summary>
        private static JsonRequest DeserializeJsonRequest(string json)
        {
            JsonRequest request = new JsonRequest();
            JsonTextReader jsonR = new JsonTextReader(new StringReader(json));
            while (jsonR.Read())
            {
                if (jsonR.TokenType == JsonToken.PropertyName)
                {
                    string propertyName = (string)jsonR.Value;

                    if (propertyName == "method")
                    {
                        request.method = jsonR.ReadAsString();
                    }
                    else if (propertyName == "id")
                    {
                        request.id = jsonR.ReadAsString();
                    }
                    else if (propertyName == "params")
                    {
                        if (jsonR.Read() && jsonR.TokenType == JsonToken.StartArray)
                        {
                            List<object> paramValues = new List<object>();

                            while (jsonR.Read() && jsonR.TokenType != JsonToken.EndArray)
                            {
                                paramValues.Add(jsonR.Value);
                            }
                            request.@params = paramValues.ToArray();
                        }
                    }
                }
            }
            return request;
        }

        private void MainQuitCommand(string quitReason)
        {
            // Stored before the quit goes to the child, so the reason is already set while it
            // shuts down.
            QuitReason = quitReason;
            appCommands.ExecuteMethodIgnoreResult("quit");
        }

        private void MainPingCommand()
        {
            // WaitOne(0) tests without blocking. Once the child is ready, the ping goes to it and
            // its "pong" reply triggers SendPong. Before that, the pong is sent at once.
            if (cefReadyEvent.WaitOne(0))
            {
                PingCefApp();
            }
            else
            {
                SendPong();
            }
        }

        private void MainNavigateCommand(string url)
        {
            OnNavigateCommand?.Invoke(this, new NavigateCommandEventArgs(url));
        }

        private void SendPong()
        {
            // The pong goes to standard output with the main-command prefix.
            Console.Out.WriteLine(MessageProcessing.rpcWebAppCommandPrefix + "pong");
        }

        private void PingCefApp()
        {
            dynamic message = new System.Dynamic.ExpandoObject();
            // Each ping takes a fresh id from the child process object.
            message.id = cefProcess.NextId;
            message.method = "ping";
            cefProcess.WriteLineToStandardInput(rpcCefCommandPrefix + Newtonsoft.Json.JsonConvert.SerializeObject(message));
        }

        private void CreatePopupObjectModelWebView(int viewId, int windowHandle)
        {
            var webViewCreationParams = new WebViewCreationParams
            {
                ViewId = viewId,
                WindowHandle = windowHandle
            };

            objectModelWebViewFactory.Create(BrowserType.Popup, webViewCreationParams);
        }

        public void Dispose()
        {
            processInputHandler.Exit();
        }
    }
}
