/*
 * Runs the launcher. Main starts debug-output capture, and Run then ends another copy of this
 * executable, builds the Unity container, marks a run as in progress in the registry, and starts
 * the child app with a base64 JSON config. The child's standard output is parsed for prefixed RPC
 * lines. Its pong and ready replies release wait handles shared with the pinger and the startup
 * wait. The child's exit callback sets ShouldExit and exiting, which stops the pinger and ends
 * Main's message loop, after which CleanUp removes the print hook and marks the run as cleanly
 * ended.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Base;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace GarmeVan.Launcher
{
    class MainApp
    {
        /// <summary>
        /// Set only by the child's exit callback; Main polls it to leave its loop.
        /// </summary>
        public bool ShouldExit { get; private set; }

        private IUnityContainer container;

        /// <summary>
        /// True only when the child exits with -1. Main maps that to -1 and every other child code
        /// to 0, so a child exiting with 2 gives a launcher exit code of 0.
        /// </summary>
        private bool gotAnErrorInApp;
        private ProcessStarter processStarter;
        private IGarmeVanLegacy garmeVanLegacy;
        private IDebugConsoleOutput debug;

        private Type[] moduleTypes = new[] {typeof(GarmeVan.Core.Module) };
        private Window invisibleHelperWindow;
        private SupressPrintDialog supressPrintDialog;
        /// <summary>
        /// Marks RPC lines in both directions; stdout lines without it are ignored.
        /// </summary>
        private string rpcMainPrefix = "0375F2D23:";
        /// <summary>
        /// Auto-reset, so each pong releases exactly one pinger wait.
        /// </summary>
        private AutoResetEvent waitForPong = new AutoResetEvent(false);
        /// <summary>
        /// Also set by the exit callback, so the startup wait ends even if the child dies before
        /// reporting ready.
        /// </summary>
        private AutoResetEvent waitForReady = new AutoResetEvent(false);

        /// <summary>
        /// Manual-reset, so once set it stays signalled for every later check.
        /// </summary>
        private ManualResetEvent exiting = new ManualResetEvent(false);
        public void Run()
        {
            KillPreviousInstance();
            Trace.WriteLine("SKNG: Starting launcher ...");
            // The container must exist before the registry check, which logs through it, and
            // before the window stub, which uses garmeVanLegacy. The child process must be
            // started before the pinger writes to its input.
            CreateContainer();
            CheckExitWasSuccessfull();

            CreateGarmeVanMainWindowStub();
            StartNodeJSObjectModel();
            StartPinger();
            StartPrinterSupression();
        }
        private void KillPreviousInstance()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                if (processes.Length > 1)
                {
                    try
                    {
                        // Only one other matching process is ended. Any error, such as the process
                        // already having exited, is swallowed so that startup continues.
                        processes.Where(p => p.Id != Process.GetCurrentProcess().Id).First().Kill();
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void CheckExitWasSuccessfull()
        {
            if (!RegistryAccess.HasNGExitedSuccessfully)
            {
                // A run that crashed left the flag at 0, which leads to this warning. A missing
                // flag reads as clean.
                container.Resolve<ILog>().Log(LogType.EventLog, LogLevel.Warning, "GarmeVanNG",
                                              "Previous GarmeVanNG instance has not been shutdown properly.");
            }

            // Reset now and set back to 1 only in CleanUp, so any exit that skips CleanUp leaves 0
            // for the next start.
            RegistryAccess.HasNGExitedSuccessfully = false;
        }
        private void StartPrinterSupression()
        {
            JObject configData = container.Resolve<IGarmeVanLegacyConfig>().Config;
            // Each level is checked for null, so a missing printing section or key means no hook
            // is installed.
            if (configData["printing"] != null && configData["printing"]["autoConfirmWindowsPrint"] != null && configData["printing"]["autoConfirmWindowsPrint"].Value<bool>())
            {
                supressPrintDialog = new SupressPrintDialog();
            }
        }
        private void CreateContainer()
        {
            container = Modules.InitializeModules(moduleTypes);

            debug = container.Resolve<IDebugConsoleOutput>();
            garmeVanLegacy = container.Resolve<IGarmeVanLegacy>();
        }
        private void CreateGarmeVanMainWindowStub()
        {
            if (garmeVanLegacy.HasGarmeVanObject)
            {
                invisibleHelperWindow = new Window()
                {
                    Height = 0,
                    Width = 0,
                    Top = 200,
                    Left = 200,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    WindowStyle = WindowStyle.None,
                    ShowInTaskbar = false,
                    Background = Brushes.Transparent,
                    AllowsTransparency = true,
                };
                // Show gives the window a native handle, and hiding it right after keeps anything
                // from appearing on screen.
                invisibleHelperWindow.Show();
                invisibleHelperWindow.Visibility = Visibility.Hidden;

                WindowInteropHelper wih = new WindowInteropHelper(invisibleHelperWindow);
                // The handle is assigned on the COM thread.
                garmeVanLegacy.EvalOnCOMThread(() => garmeVanLegacy.GarmeVanObject.MainUIWindow = wih.Handle);
            }
        }
        private void StartPinger()
        {
            debug.WriteLine("Starting pinger");

            var timer = new DispatcherTimer();
            // The tick stops the timer first, so the 8-second interval counts from each pong
            // rather than running on a fixed beat. WaitAny blocks this dispatcher thread until the
            // pong arrives or the child exits.
            timer.Tick += (object sender, EventArgs e) =>
            {
                timer.Stop();
                LegacyPing();
                processStarter.WriteLineToStandardInput(rpcMainPrefix + "ping");
                WaitHandle.WaitAny(new WaitHandle[] { waitForPong, exiting });
                // A zero timeout only tests the exit state without blocking.
                if (exiting.WaitOne(0))
                {
                    return;
                }

                timer.Start();
            };
            timer.Interval = TimeSpan.FromSeconds(8);
            timer.Start();
        }

        internal void LegacyPing()
        {
            if (!garmeVanLegacy.HasGarmeVanObject)
            {
                return;
            }

            int processId = Process.GetCurrentProcess().Id;
            // The launcher's own process id goes with the ping.
            garmeVanLegacy.EvalOnCOMThread(() => garmeVanLegacy.GarmeVanObject.Ping("GarmeVan_StartupApp", processId));
        }

        private void StartNodeJSObjectModel()
        {
            this.processStarter = new ProcessStarter();
            // Only "pong" and "ready" after the prefix are acted on; other commands fall through
            // and are ignored.
            this.processStarter.StandardOutLineEmitted += line =>
            {
                if (line.StartsWith(rpcMainPrefix))
                {
                    var command = line.Substring(rpcMainPrefix.Length);
                    switch (command)
                    {
                        case "pong":
                            this.waitForPong.Set();
                            return;
                        case "ready":
                            this.waitForReady.Set();
                            return;
                    }
                }
            };

            string configString = CreateConfigJsonString();

            // Base64 keeps the JSON's quotes and spaces inside a single command-line argument.
            var args = String.Format("config={0}", configString);
            var wd = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                );

            // The child executable is expected in the same directory as the launcher assembly,
            // which is also its working directory.
            this.processStarter.StartProcess(
                System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GarmeVan.App.exe"),
                args,
                wd,
                exitCode =>
                {
                    debug.WriteLine(String.Format("GarmeVan.App.exe Exited: {0}", exitCode));
                    if (exitCode == -1)
                    {
                        this.gotAnErrorInApp = true;
                    }
                    debug.WriteLine("Closing launcher main window.");
                    debug.WriteLine("Initiating shutdown.");
                    this.ShouldExit = true;
                    this.exiting.Set();
                    // Releases the startup wait loop below if the child exits early.
                    this.waitForReady.Set();
                }
            );

            // Pumps Windows messages in 1 ms steps until the child reports ready or exits, so Run
            // and the pinger do not go on before then.
            while (!this.waitForReady.WaitOne(0))
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(1);
            }
        }

        private static string CreateConfigJsonString()
        {
            // The result has the shape
            // {"app":{"manifest":{startupFile,isRootApp,type}},"global":{}}.
            var result = new JObject();

            var app = new JObject();

            var manifest = new JObject();
            manifest["startupFile"] = "assets/rootApp/main.js";
            manifest["isRootApp"] = true;
            manifest["type"] = "webAndNode";

            app["manifest"] = manifest;

            result["app"] = app;

            var global = new JObject();

            result["global"] = global;

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(result.ToString()));
        }

        [STAThread]
        static int Main(string[] args)
        {
            // Started first so that the launcher's own trace lines are captured too.
            LogWriter.Start();

            var mainApp = new MainApp();
            try
            {
                mainApp.Run();

                while (!mainApp.ShouldExit)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(1);
                }

                mainApp.CleanUp();
            }
            finally
            {
                // Runs even if Run throws, but in that case CleanUp is skipped and the clean-exit
                // flag stays 0.
                LogWriter.Stop();
            }

            int exitCode = mainApp.gotAnErrorInApp ? -1 : 0;
            // Environment.Exit ends the process here with the computed code.
            Environment.Exit(exitCode);

            return exitCode;
        }

        private void CleanUp()
        {
            debug.WriteLine("Cleaning up.");
            if (supressPrintDialog != null)
            {
                supressPrintDialog.Dispose();
            }

            RegistryAccess.HasNGExitedSuccessfully = true;

            debug.WriteLine("Exiting...");
        }
    }
}
