/*
 * Hosts a Node.js application and relays a small console protocol between a launcher and the Node
 * process. Main builds the module from the listed module types, and the constructor starts Node
 * with filtered command-line arguments and subscribes to launcher input lines. Main then pumps
 * Windows Forms events until Node's exit callback sets ShouldExit. A launcher "ping" is forwarded
 * to Node and answered with "pong" once Node replies; an AutoResetEvent shared by the input
 * handler and the Node message handler signals the reply. A launcher "quit" is forwarded to Node,
 * Node's "ready" is echoed to the launcher, and other Node output goes to Trace.
 */
using Microsoft.Practices.Unity;
using GarmeVan.Base;
using GarmeVan.Core.Contracts;
using GarmeVan.ObjectModelJSEngine.Contracts;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace GarmeVan.NodeJSApp {
    public class NodeJSAppModule : ISubAppModule, IDisposable {
        /// <summary>
        /// All these types are passed together to Modules.InitializeModules, which yields the
        /// container every Resolve call below uses.
        /// </summary>
        public static Type[] ModuleTypes = {
            typeof(GarmeVan.Core.Module),
            typeof(GarmeVan.Objects.Module),
            typeof(GarmeVan.ObjectModelJSEngine.Module),
            typeof(GarmeVan.NodeJSApp.Module),
            typeof(GarmeVan.WebView.Module)
        };

        [STAThread]
        static void Main(string[] args)
        {
            var app = new GarmeVan.NodeJSApp.NodeJSAppModule(Modules.InitializeModules(ModuleTypes));
            // Only the onExit callback sets ShouldExit; DoEvents keeps the message pump running
            // and Sleep(1) stops the loop from spinning a core.
            while (!app.ShouldExit)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        private IUnityContainer container;
        private IObjectModelJSEngine objectModelNodeJS;
        private INodeJSProcess nodeProcess;

        // NodeJSApp and Node.js can communicate with each other e.g. to end the program,
        // but they must not accidentally read messages determined for the other side.
        // Hence, every message prefix needs the respective perfix for the receiving side.
        private string rpcFromLauncherMessagePrefix = "0375F2D23:";
        private string rpcNodeMessagePrefix = "FD24BB4C0:";

        // A little pingpong with node is done using console.

        public NodeJSAppModule(IUnityContainer container)
        {
            this.container = container;
            // Run is called from the constructor, so Node is started and both handlers are
            // attached before Main enters its loop.
            Run();
        }

        public int ExitCode { get; private set; } = 0;

        public bool ShouldExit { get; private set; } = false;

        /// <summary>
        /// Each Set releases one WaitOne and then resets; a pong arriving with nobody waiting stays
        /// signalled until the next wait consumes it.
        /// </summary>
        private AutoResetEvent waitForPong = new AutoResetEvent(false);

        void Run() {
            Trace.WriteLine("Starting NodeJSApp ...");

            var commandLine = container.Resolve<ICommandLine>();
            // debugport is dropped because it is passed separately as debugPort, and the
            // ignore-case match also catches "debugPort". Example: pairs (debug,true),
            // (debugPort,5858), (verbose,"") give "debug=true verbose".
            var noExtraCommandLineKeys = new string[] { "debugport" };
            var extraCommanlineArgsEncoded = string.Join(" ", commandLine.GetArguments().Where(pair => !noExtraCommandLineKeys.Contains(pair.Key, StringComparer.OrdinalIgnoreCase))
                .Select(pair => !string.IsNullOrEmpty(pair.Value) ? pair.Key + "=" + pair.Value : pair.Key));
            StartNodeJSObjectModel(commandLine.GetArgument<bool>("debug"), commandLine.GetArgument<int>("debugPort"), extraCommanlineArgsEncoded);

            var inputReader = container.Resolve<IProcessInputHandler>();
            // Lines without the launcher prefix, and prefixed messages other than ping or quit,
            // are ignored.
            inputReader.InputLineRead += (line) => {
                if(line.StartsWith(rpcFromLauncherMessagePrefix))
                {
                    var message = line.Substring(rpcFromLauncherMessagePrefix.Length);
                    if (message == "ping")
                    {
                        // This blocks the input handler for up to 80 seconds while waiting for
                        // Node's reply.
                        this.PingNodeAndPong();
                    }
                    else if (message == "quit")
                    {
                        this.Quit();
                    }
                }
                return false;
            };
        }

        private void Quit()
        {
            // Node is only asked to quit; the program ends later, when Node's exit invokes the
            // onExit callback.
            nodeProcess.SendMessage(rpcNodeMessagePrefix + "quit");
        }

        private void PingNodeAndPong()
        {
            nodeProcess.SendMessage(rpcNodeMessagePrefix + "ping");
            // On timeout nothing is written, so the launcher gets no reply for that ping.
            if (this.waitForPong.WaitOne(80000)) // 80 secs in milliseconds
            {
                Console.WriteLine(rpcFromLauncherMessagePrefix + "pong");
            }
        }

        private void StartNodeJSObjectModel(bool debug, int debugPort, string commandLine)
        {
            var applicationConfig = container.Resolve<IApplicationConfig>();
            var appInfoStatic = container.Resolve<IAppInfo>();
            appInfoStatic.IsRoot = applicationConfig.Get("app.manifest.isRootApp", false);
            var startupFile = applicationConfig.Get<string>("app.manifest.startupFile");
            appInfoStatic.AppGuid = applicationConfig.Get<string>("app.manifest.appGuid");
            appInfoStatic.InstanceId = applicationConfig.Get<string>("app.instanceId");
            appInfoStatic.Id = applicationConfig.Get<string>("app.id");
            appInfoStatic.StartMode = applicationConfig.Get<string>("app.startType", "normal");
            var objectModelNodeJSFactory = container.Resolve<IObjectModelNodeJSFactory>();
            var debugFileArg = -1;
            // The onExit callback stores Node's exit code and sets ShouldExit, which ends the loop
            // in Main.
            this.objectModelNodeJS = objectModelNodeJSFactory.Create(startupFile, debugFileArg, debug, debugPort,
                commandLine,
                (int exitCode) => { // onExit
                    this.ExitCode = exitCode;
                    this.ShouldExit = true;
                });
            this.nodeProcess = container.Resolve<INodeJSProcess>();
            this.nodeProcess.MessageReceived += (message) =>
            {
                if (message.StartsWith(this.rpcNodeMessagePrefix))
                {
                    var rpcMessage = message.Substring(this.rpcNodeMessagePrefix.Length);
                    if (rpcMessage == "pong")
                    {
                        // Releases the PingNodeAndPong call waiting on this event, which then
                        // writes the pong to the launcher.
                        this.waitForPong.Set();
                    }
                    else if (rpcMessage == "ready")
                    {
                        Console.WriteLine(rpcFromLauncherMessagePrefix + "ready"); // emit ready event to launcher when ready
                    }
                }
                else
                {
                    // Messages without the Node prefix are treated as ordinary output and only
                    // traced.
                    Trace.WriteLine(message);
                }
            };
        }

        public void Dispose() {
            // Node is terminated only if it has not already exited through the onExit callback.
            if (!ShouldExit)
            {
                this.nodeProcess.Terminate();
            } 
        }
    }
}
