using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.Unity;
using GarmeVan.Base;
using GarmeVan.Core.Contracts;

namespace GarmeVan.WebViewApp
{
    public class WebViewAppModule : ISubAppModule, IDisposable
    {
        public bool ShouldExit { get; private set; }
        public int ExitCode { get; private set; }

        private readonly IUnityContainer container;
        private IProcessStarter cefProcess;

        // dependencies
        private IDebugConsoleOutput debug;
        private IGarmeVanLegacy skLegacy;

        // this app's module instances
        private MainView mainView;
        private MessageProcessing messageProcessing;
        private Cache cache;

        // other stuff
        private ICommandLine commandLine;
        private int cefExitCode;
        private bool hasCleanedUp;
        private IApplicationConfig applicationConfig;

        public WebViewAppModule(IUnityContainer container)
        {
            this.container = container;
            InitializeModules();
            Run();
        }

        public void InitializeModules()
        {
            commandLine = container.Resolve<ICommandLine>();
            applicationConfig = container.Resolve<IApplicationConfig>();
            debug = container.Resolve<IDebugConsoleOutput>();
            skLegacy = container.Resolve<IGarmeVanLegacy>();
            applicationConfig = container.Resolve<IApplicationConfig>();

            var appInfo = container.Resolve<IAppInfo>();
            appInfo.IsRoot = applicationConfig.Get("app.manifest.isRootApp", false);
            appInfo.AppGuid = applicationConfig.Get<string>("app.manifest.appGuid");
            appInfo.InstanceId = applicationConfig.Get<string>("app.instanceId");
            appInfo.Id = applicationConfig.Get<string>("app.id");
            appInfo.StartMode = applicationConfig.Get("app.startType", "normal");

            cache = new Cache(container);
        }

        private void Run()
        {
            Trace.WriteLine($"Starting WebViewApp ...");

            CleanUpSkLegacyWindows();
            StartCefProcess();

            if (applicationConfig.Get<string>("app.manifest.type") == "webAndNode" &&
                applicationConfig.Exists("app.manifest.startupPage") ||
                applicationConfig.Get<string>("app.manifest.type") == "web" &&
                applicationConfig.Exists("app.manifest.startupFile"))
            {
                mainView = new MainView(container);
            }

            // Notify watchdog that we are ready
            Console.Out.WriteLine("8A491A49C:ready");
        }

        private void CleanUpSkLegacyWindows()
        {
            if (!skLegacy.HasGarmeVanObject)
            {
                return;
            }

            skLegacy.EvalOnCOMThreadAsync(() =>
            {
                // close possibly opened windows
                dynamic windows = skLegacy.GarmeVanObject.WindowList.Windows;
                var toClose = new List<dynamic>
                {
                    // close all GarmeVan windows that are not the MainWindow:
                    // that mean all Popups and all closable user windows
                    // CAUTION: If we close the MainWindow here, the whole setup will be ended!
                };
                for (int i = 1; i <= windows.Count; i++)
                {
                    dynamic window = windows.Item(i);
                    if (window.WindowType == 2 && !window.GarmeVanWindow.IsMainWindow)
                    {
                        toClose.Add(window.GarmeVanWindow);
                    }
                }

                foreach (var window in toClose)
                {
                    window.Close();
                }
            });
        }

        private void StartCefProcess()
        {
            var cefProcessExited = new ManualResetEvent(false);
            var cefReadyEvent = new ManualResetEvent(false);
            cache.EnsureCache();
            StartCefProcessAndRegister(CreateCefProcessCmdLineArgs(), cefProcessExited, cefReadyEvent);

            // 1. wait for the CEF process to be ready, which means it has showed its blank console window
            // 2. Note that we do this here because it is important that CEF is ready before we create our webview window.
            //    However, we already want to start CefSharp right away, because it has a huge initialization and we
            //    can parallelize initializing CEF while we initialize the Host
            try
            {
                WaitForCefReady(cefReadyEvent, cefProcessExited);
            }
            catch
            {
                // The constructor throws, so Dispose never runs: do not leave CEF running
                cefProcess.TerminatesProcess();
                throw;
            }
        }

        private void StartCefProcessAndRegister(string newCmdLineArgs, ManualResetEvent cefProcessExited, ManualResetEvent cefReadyEvent)
        {
            cefProcess = container.Resolve<IProcessStarter>(); // Resolving because we do not know the concrete type!
            container.RegisterInstance("cefProcess", cefProcess);
            messageProcessing = new MessageProcessing(container, cefProcess, cefReadyEvent);
            messageProcessing.OnNavigateCommand += MessageProcessing_OnNavigateCommand;

            var currentAssemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var chromiumDir = Path.Combine(currentAssemblyDir, "..", "Chromium");
            var cefAppPath = Path.Combine(chromiumDir, "GarmeVan.CefApp.exe");
            cefProcess.StartProcess(cefAppPath, newCmdLineArgs, chromiumDir, exitCode =>
            {
                debug.WriteLine($"GarmeVan.CefApp.exe Exited: {exitCode}");
                cefExitCode = exitCode;
                ExitCode = messageProcessing.QuitReason == "logout" ? 1 : cefExitCode;
                ShouldExit = true;
                cefProcessExited.Set();
            });
        }

        private void MessageProcessing_OnNavigateCommand(object sender, NavigateCommandEventArgs e)
        {
            mainView?.ObjectModelWebView.LoadUrl(new Uri(e.Url), true);
        }

        private void WaitForCefReady(ManualResetEvent ready, ManualResetEvent cefProcessExited)
        {
            const int timeout = 120000;
            WaitHandle.WaitAny(new[] { ready, cefProcessExited }, timeout);

            // This is independent of the settings because what would we do without CEF?
            if (cefProcessExited.WaitOne(0))
            {
                throw new Exception($"CefApp has been exited before it was ready!");
            }
            if (!ready.WaitOne(0))
            {
                throw new Exception($"CefApp did not start in time (10s)!");
            }
        }

        private string CreateCefProcessCmdLineArgs()
        {
            var result = new StringBuilder();
            var args = commandLine.GetArguments();

            // Overwrite the lanauge parameter, use sites language as fallback before current OS language
            var selectedLanguage = applicationConfig.Get("global.language.defaultLanguage", CultureInfo.CurrentCulture.Name);
            args["language"] = selectedLanguage; // Unique key in a requests args, therefore prevent other value to be added here!

            args.Add("cachePath", cache.CachePath);
            args.Add("assetsPath", Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "assets"));

            foreach (var arg in args)
            {
                var key = arg.Key;
                var value = arg.Value;
                var wholeArg = key + (value != "" ? "=" : "") + value;
                // in case we have spaces, surround with quotes
                if (wholeArg.Contains(" "))
                {
                    wholeArg = "\"" + wholeArg + "\"";
                }
                result.Append(wholeArg + " ");
            }
            return result.ToString();
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (hasCleanedUp)
            {
                return;
            }
            hasCleanedUp = true;
            // We need to be able to make a good looking fadeout, so request the cefProcess to quit first and then wait for it to quit!
            if (!ShouldExit)
            {
                cefProcess.TerminatesProcess(); // However, it may already have quit itself upon our request!
            }

            // This may take a while up to 2 seconds
            while (!ShouldExit)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
            messageProcessing.Dispose();

            container.Dispose();

            mainView?.Dispose();

            var quitBecauseOfScreenSaver = messageProcessing.QuitReason == "screensaver";
            cache.ClearCache(true, quitBecauseOfScreenSaver);

            // Notify watchdog that we have shut down
            Console.Out.WriteLine("8A491A49C:shutdown");
        }
        #endregion

        [STAThread]
        public static int Main(string[] args)
        {
            using (var module = new WebViewAppModule(Modules.InitializeModules(ModuleTypes)))
            {
                // Wait until our Module is shutting down
                while (!module.ShouldExit)
                {
                    Application.DoEvents();
                    Thread.Sleep(1);
                }
                return module.ExitCode;
            }
        }

        public static Type[] ModuleTypes = new Type[]
        {
            typeof(Core.Module),
            typeof(Objects.Module),
            typeof(ObjectModelJSEngine.Module),
            typeof(WebView.Module),
            typeof(Module)
        };
    }
}
