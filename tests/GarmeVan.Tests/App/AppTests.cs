/*
 * Starts GarmeVan.App.exe with a configuration built by AppProcess and drives it over its standard
 * streams: Send writes a line in, WaitFor returns an output line containing the given text, and
 * WaitForExit gives the exit code. Each test picks a manifest type (node, web, or the root app's
 * webAndNode) and checks that the App starts it, relays lines both ways and ends with the expected
 * code. The kiosk test also scans /proc for leftover processes of its run, so it needs Linux.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.App
{
    /// <summary>GarmeVan.App.exe hosting its sub-apps, started as the launcher starts it (config=base64 JSON, working dir out/bin).</summary>
    public class AppTests
    {
        /// <summary>
        /// Every call writes into one shared temp folder, replacing any earlier file of that name,
        /// and returns the full path that tests hand to the App.
        /// </summary>
        private static string TempFile(string name, string text)
        {
            var dir = Path.Combine(Path.GetTempPath(), "GarmeVan.Tests.App");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void HostsANodeSubAppAndReturnsItsExitCode()
        {
            // The script announces itself, answers ping with pong and exits with 3 on quit; the
            // App is then expected to end with that same 3.
            var script = TempFile("app.js", "console.log('FD24BB4C0:ready');\n" +
                "require('readline').createInterface({ input: process.stdin }).on('line', function (l) {\n" +
                "  if (l === 'FD24BB4C0:ping') console.log('FD24BB4C0:pong');\n" +
                "  if (l === 'FD24BB4C0:quit') process.exit(3);\n" +
                "});");
            using (var app = AppProcess(new JObject { ["type"] = "node", ["startupFile"] = script }))
            {
                Assert.Equal("0375F2D23:ready", app.WaitFor("0375F2D23:ready")); // whole line: no BOM from the console set-up
                app.Send("0375F2D23:ping");
                app.WaitFor("0375F2D23:pong");
                app.Send("0375F2D23:quit");
                Assert.Equal(3, app.WaitForExit());
            }
        }

        [Fact]
        public void HostsAWebSubAppAndReturnsItsExitCode()
        {
            // The page logs its own title from a script, so the later page: line shows both that
            // the page ran and that its console output reaches the App's output.
            var page = TempFile("main.html", "<html><head><title>Main</title></head><body><script>console.log('loaded ' + document.title);</script></body></html>");
            using (var app = AppProcess(new JObject { ["type"] = "web", ["startupFile"] = page }))
            {
                app.WaitFor("8A491A49C:ready");
                app.WaitFor("page: loaded Main");
                app.Send("8A491A49C:quit logout");
                // Quit with logout ends the App with 1; the shutdown line is waited for only after
                // the exit, so WaitFor must also find lines written before the process ended.
                Assert.Equal(1, app.WaitForExit());
                app.WaitFor("8A491A49C:shutdown");
            }
        }

        [Fact]
        public void RootAppHostsWebAndNodeAndEndsWhenOneEndsWithAnError()
        {
            // the launcher's config; a kiosk configuration without apps, as node is killed here and cannot end them
            TempFile("apps.json", "{\"apps\":[]}");
            using (var app = AppProcess(RootManifest, "GARMEVAN_LEGACYHOST_SETTINGS", TempFile("host.json", "{\"configFile\":\"apps.json\"}")))
            {
                app.WaitFor("8A491A49C:ready");
                app.WaitFor("0375F2D23:ready");
                app.Send("0375F2D23:ping");
                app.WaitFor("0375F2D23:pong");
                app.Send("8A491A49C:quit logout"); // node still runs
                Assert.Equal(1, app.WaitForExit());
            }
        }

        [Fact]
        public void RootAppStartsTheKioskAppsAndAnswersTheirAppRequests()
        {
            // the example kiosk configuration: a web app on examples/webApp.html, whose page starts examples/nodeApp.js;
            // every process of the run carries the variable
            var run = Guid.NewGuid().ToString();
            // Reads every /proc entry's environ file for this run's GUID, so it stays true while
            // any process carrying the variable, the App included, is alive.
            bool Left() => Directory.GetDirectories("/proc").Any(dir =>
            {
                try { return File.ReadAllText(Path.Combine(dir, "environ")).Contains("GARMEVAN_TESTS_RUN=" + run); }
                catch (Exception) { return false; } // no process, or not ours to read
            });
            using (var app = AppProcess(RootManifest, "GARMEVAN_TESTS_RUN", run))
            {
                app.WaitFor("page: loaded GarmeVan web example");
                app.WaitFor("page: app 1 started app 2");
                app.WaitFor(",\"about:blank\","); // the answers of examples/nodeApp.js
                app.WaitFor("page: sendMessage to the second app: {\"result\":true}");
                app.WaitFor("page: sendMessage to app -1: {\"error\":{\"message\":\"unknown app id -1\"}}");
                app.Send("0375F2D23:quit"); // node ends the apps it started
                app.Send("8A491A49C:quit");
                // Polls every 200 ms for up to 30 seconds, since the apps end some time after the
                // quit lines; the assertion below fails if one is still there.
                for (var end = DateTime.UtcNow.AddSeconds(30); Left() && DateTime.UtcNow < end;) Thread.Sleep(200);
                Assert.False(Left(), "a process of the run is left");
                Assert.Equal(0, app.WaitForExit());
            }
        }

        private static readonly JObject RootManifest = new JObject { ["startupFile"] = "assets/rootApp/main.js", ["isRootApp"] = true, ["type"] = "webAndNode" };

        /// <summary>Starts the App with the environment variable set, if one is given.</summary>
        private static ProgramProcess AppProcess(JObject manifest, string variable = null, string value = null)
        {
            // Wraps the manifest as app.manifest beside an empty global object, e.g.
            // {"app":{"manifest":{"type":"web",...}},"global":{}}, and passes it base64-encoded as
            // one config= argument.
            var json = new JObject { ["app"] = new JObject { ["manifest"] = manifest }, ["global"] = new JObject() }.ToString();
            return new ProgramProcess("GarmeVan.App.exe", "config=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)),
                variable == null ? null : new Dictionary<string, string> { [variable] = value });
        }
    }
}
