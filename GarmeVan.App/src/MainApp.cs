/*
 * Reads the manifest type from the configuration to choose which sub-apps to run, builds one Unity
 * container from their combined module types, and then creates them with it. Non-root apps get a
 * console first. The main thread pumps Windows Forms messages until every sub-app reports it
 * should exit or one exits with an error, then shuts down the dispatcher, disposes each sub-app
 * and returns an exit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using GarmeVan.Base;
using GarmeVan.Core;
using GarmeVan.Core.Contracts;
using GarmeVan.NodeJSApp;
using GarmeVan.WebViewApp;
using Trace = System.Diagnostics.Trace;

namespace GarmeVan.App;

internal class MainApp
{
    [DllImport("kernel32.dll")]
    private static extern bool AllocConsole();

    [DllImport("kernel32.dll")]
    static extern bool AttachConsole(int pid);

    [STAThread]
    static int Main(string[] args)
    {
        FormUtils.SetDefaultIcon();
        var config = new ApplicationConfig(new CommandLine());
        // "webAndNode" sets both flags; any other value, including a missing one, sets neither, so
        // the list stays empty and the loop ends on its first pass.
        var hasWeb = config.Get<string>("app.manifest.type") == "web" || config.Get<string>("app.manifest.type") == "webAndNode";
        var hasNode = config.Get<string>("app.manifest.type") == "node" || config.Get<string>("app.manifest.type") == "webAndNode";

        if (!config.Get("app.manifest.isRootApp", false))
        {
            // -1 attaches to the parent process's console; a new one is allocated only when that
            // fails.
            if (!AttachConsole(-1))
            {
                AllocConsole();
            }
            Console.OutputEncoding = new System.Text.UTF8Encoding(false); // without BOM (Mono writes one)
        }

        var subApps = new List<ISubAppModule>();
        IEnumerable<Type> moduleTypes = [];
        if (hasNode)
            moduleTypes = moduleTypes.Union(NodeJSAppModule.ModuleTypes);
        if (hasWeb)
            moduleTypes = moduleTypes.Union(WebViewAppModule.ModuleTypes);
        // Must run before the sub-apps are constructed, since each one takes this container.
        var container = Modules.InitializeModules(moduleTypes);

        if (hasWeb)
            subApps.Add(new WebViewAppModule(container));
        if (hasNode)
            subApps.Add(new NodeJSAppModule(container));

        bool failedExit = false;
        bool shouldExit = true;
        do
        {
            Application.DoEvents();
            Thread.Sleep(1);
            shouldExit = true;
            failedExit = false;
            for (int i = 0; i < subApps.Count; i++)
            {
                // One sub-app that has exited with a nonzero code ends the loop even while the
                // others are still running.
                if (subApps[i].ShouldExit && subApps[i].ExitCode != 0)
                    failedExit = true;
                shouldExit = shouldExit && subApps[i].ShouldExit;
            }
        } while (!shouldExit && !failedExit);
        Dispatcher.CurrentDispatcher.InvokeShutdown();

        int exitCode = 0;
        // The last nonzero code in list order wins: web 2 and node 3 give 3.
        for (int i = 0; i < subApps.Count; i++)
        {
            if (subApps[i].ExitCode != 0)
                exitCode = subApps[i].ExitCode;
            subApps[i].Dispose();
        }

        Trace.WriteLine($"Exiting app with exitCode {exitCode}");
        return exitCode;
    }
}
